// Stand-in for the ERP's REST API (the Eticadata API the service integrates with: login, open
// company, work sheets, state updates, finishing a work sheet, the older "Gop" works and employee
// records, employees), which is not available here. A console program of its own:
//     mono ErpServer.exe <port> <data folder>
// It listens on http://127.0.0.1:<port>/ and routes on the last segment of the path, so the
// service's URL settings name it as http://127.0.0.1:<port>/<anything>/<endpoint>:
//   login (POST)         answers a new session cookie (ASP.NET_SessionId); every login is appended
//                        to login.jsonl; an empty "login" is refused without a cookie.
//   openCompany (POST)   appended to openCompany.jsonl.
//   tasks, tasksById, gop, employees (GET)
//                        serve <endpoint>.json of the data folder (a JSON array; [] when missing).
//   updateState, gopEmployees (POST)
//                        appended to <endpoint>.jsonl, answered {"sucesso": true}.
//   finish (POST)        appended to finish.jsonl; {"sucesso": true} when the work sheet
//                        (codSeccao, codExercicio, numDoc, tipoDoc) is one of tasks.json, else
//                        {"sucesso": false, "mensagem": ...}.
//   logout (POST)        ends the session.
// These ERP endpoints refuse a call without a live session cookie (401, a JSON object). Any other
// endpoint (the SGM API, which has no login) is served from <endpoint>.json on GET and appended to
// <endpoint>.jsonl on POST. Every answer is JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ErpServer
{
    public class Server
    {
        static readonly string[] SessionEndpoints = { "opencompany", "tasks", "tasksbyid", "updatestate", "finish", "gop", "gopemployees", "employees", "logout" };

        readonly HttpListener listener = new HttpListener();
        readonly HashSet<string> sessions = new HashSet<string>();
        readonly object fileLock = new object();
        Thread thread;

        public string DataFolder { get; private set; }

        public Server(int port, string dataFolder)
        {
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: ErpServer.exe <port> <data folder>");
                return;
            }
            Server server = new Server(Convert.ToInt32(args[0]), args[1]);
            server.Start();
            Console.WriteLine("ERP stand-in on http://127.0.0.1:" + args[0] + "/, data in " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Answer(context.Response, 500, new JObject { ["sucesso"] = false, ["mensagem"] = ex.Message });
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string endpoint = request.Url.AbsolutePath.TrimEnd('/').Split('/').Last();
            string name = endpoint.ToLowerInvariant();
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + request.HttpMethod + " " + request.Url.AbsolutePath + " " + body);

            Cookie cookie = request.Cookies["ASP.NET_SessionId"];
            string session = cookie == null ? null : cookie.Value;
            if (name == "login")
            {
                JObject login = JObject.Parse(body == "" ? "{}" : body);
                Record("login", body);
                if (string.IsNullOrEmpty((string)login["login"]))
                {
                    Answer(context.Response, 401, new JObject { ["sucesso"] = false, ["mensagem"] = "Login inválido" });
                    return;
                }
                session = Guid.NewGuid().ToString("N");
                lock (sessions)
                {
                    sessions.Add(session);
                }
                context.Response.AppendHeader("Set-Cookie", "ASP.NET_SessionId=" + session + "; path=/");
                Answer(context.Response, 200, new JObject { ["sucesso"] = true });
                return;
            }
            if (SessionEndpoints.Contains(name))
            {
                lock (sessions)
                {
                    if (session == null || !sessions.Contains(session))
                    {
                        Answer(context.Response, 401, new JObject { ["sucesso"] = false, ["mensagem"] = "Sessão inválida" });
                        return;
                    }
                    if (name == "logout")
                    {
                        sessions.Remove(session);
                    }
                }
            }

            if (request.HttpMethod == "GET")
            {
                string file = Path.Combine(DataFolder, endpoint + ".json");
                Answer(context.Response, 200, File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : new JArray());
                return;
            }

            Record(endpoint, body);
            if (name == "finish")
            {
                JObject sheet = JObject.Parse(body);
                Answer(context.Response, 200, IsKnownSheet(sheet)
                    ? new JObject { ["sucesso"] = true }
                    : new JObject { ["sucesso"] = false, ["mensagem"] = "Folha de obra inexistente" });
                return;
            }
            Answer(context.Response, 200, new JObject { ["sucesso"] = true });
        }

        /// <summary>Whether tasks.json holds the work sheet the body names.</summary>
        bool IsKnownSheet(JObject sheet)
        {
            string file = Path.Combine(DataFolder, "tasks.json");
            if (!File.Exists(file))
            {
                return false;
            }
            string[] keys = { "codSeccao", "codExercicio", "numDoc", "tipoDoc" };
            return JArray.Parse(File.ReadAllText(file)).OfType<JObject>()
                .Any(task => keys.All(key => (string)task[key] == (string)sheet[key]));
        }

        void Record(string endpoint, string body)
        {
            string line = body == "" ? "{}" : JToken.Parse(body).ToString(Formatting.None);
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(DataFolder, endpoint + ".jsonl"), line + "\n");
            }
        }

        static void Answer(HttpListenerResponse response, int status, JToken json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
