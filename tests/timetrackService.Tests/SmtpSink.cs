/*
 * A small SMTP receiver on a loopback port that the system picks. A background thread accepts one
 * connection at a time and answers every command with a fixed reply. Each finished message is
 * added to Messages. Dispose stops the listener, which makes the blocked accept throw and ends the
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace timetrackService.Tests
{
    /// <summary>An SMTP server on 127.0.0.1 (a free port) that keeps each message's recipients and data.</summary>
    class SmtpSink : IDisposable
    {
        public class Message
        {
            /// <summary>
            /// Kept as sent after the colon of each RCPT line, trimmed, with any angle brackets
            /// included.
            /// </summary>
            public List<string> Recipients = new List<string>();
            public string Data = "";
        }

        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The server thread adds to this list under a lock on the list itself, so readers must
        /// take the same lock.
        /// </summary>
        public readonly List<Message> Messages = new List<Message>();

        public SmtpSink()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.ASCII))
                    using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                    {
                        writer.WriteLine("220 localhost");
                        var message = new Message();
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Only the first four characters decide the command, so lines such as
                            // 'MAIL FROM:' or 'EHLO x' simply get '250 ok'.
                            string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                            if (command == "RCPT")
                            {
                                // Everything after the first colon is kept. With no colon, IndexOf
                                // gives -1 and the whole line is kept.
                                message.Recipients.Add(line.Substring(line.IndexOf(':') + 1).Trim());
                            }
                            if (command == "DATA")
                            {
                                writer.WriteLine("354 go on");
                                var data = new StringBuilder();
                                // Reads up to the lone '.' line and undoes dot-stuffing, so '..x'
                                // is stored as '.x'.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                                }
                                message.Data = data.ToString();
                                lock (Messages)
                                {
                                    Messages.Add(message);
                                }
                                // A new Message keeps a second transaction on the same connection
                                // apart from the first.
                                message = new Message();
                            }
                            // After DATA, this is the reply to the message's closing dot, not to
                            // the DATA line.
                            writer.WriteLine(command == "QUIT" ? "221 bye" : "250 ok");
                            if (command == "QUIT")
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
