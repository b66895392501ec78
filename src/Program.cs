/*
 * Runs a polling loop either as a Windows service or from the console, depending on
 * `Environment.UserInteractive`. `Start` first builds one `timetrackService` per cloud account
 * that has service enabled. It then waits until the next whole minute and starts a timer that
 * calls `CheckStatus` every 60 seconds. The timer runs until the shared `autoEvent` is signalled
 * by `Stop` or `Service.OnStop`. `Start` creates that event, so it must run before either of those
 * signals it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.ServiceProcess;
using System.Threading;
using time.track.utils;

namespace time.track
{
    class Program
    {
        /// <summary>
        /// Created fresh by each `Start` call and blocked on at its end. `Stop` and
        /// `Service.OnStop` set it to end the loop, so calling them before `Start` has run finds it
        /// null.
        /// </summary>
        static AutoResetEvent autoEvent;

        public const string ServiceName = "timetrack_Service";
        /// <summary>
        /// Static and never cleared, so every `Start` call adds to the same list that `CheckStatus`
        /// walks.
        /// </summary>
        private static List<timetrackService> listServices = new List<timetrackService>();
        public class Service : ServiceBase
        {
            private Thread _thread;
            private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);

            public Service()
            {
                ServiceName = Program.ServiceName;
            }

            /// <summary>
            /// Runs `Start` on a background STA thread so the service control manager gets control
            /// back at once while `Start` blocks in `WaitOne`.
            /// </summary>
            protected override void OnStart(string[] args)
            {
                _thread = new Thread(() => Start("service mode"));
                _thread.Name = "ServiceThread";
                _thread.IsBackground = true;
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
            }

            protected override void OnStop()
            {

                _shutdownEvent.Set();
                autoEvent.Set();
                // Setting `autoEvent` lets `Start` leave `WaitOne` and dispose the timer; if the
                // thread has not finished within 3000 ms it is aborted.
                if (!_thread.Join(3000))
                { // give the thread 3 seconds to stop
                    _thread.Abort();
                }

            }
        }

        [STAThread]
        static void Main(string[] args)
        {

            // In console mode `Start` blocks the main thread until `autoEvent` is signalled, and
            // `Stop` runs only after it returns.
            if (Environment.UserInteractive)
            {
                Start("console mode");
                Stop();
            }
            else
            {
                using (var service = new Service())
                {
                    ServiceBase.Run(service);
                }
            }
        }

        private static void Start(string startMode)
        {
            autoEvent = new AutoResetEvent(false);

            List<string> lstAccounts;
            // Each account string is expected as "id|flag", for example "42|True". Only entries
            // whose flag converts to true get a polling service.
            if (timetrackService.CheckCloud(out lstAccounts))
            {
                foreach (string account in lstAccounts)
                {
                    time.track.utils.Shared.Log.Debug(account);
                    string[] parms = account.Split('|');
                    if (parms.Length > 1)
                    {
                        // `Convert.ToBoolean` accepts only "True" or "False" (any case); any other
                        // text throws here.
                        if (Convert.ToBoolean(parms[1]))
                        {
                            time.track.utils.Shared.Log.Debug("Start service for account: " + parms[0]);
                            listServices.Add(new timetrackService(parms[0]));
                        }
                        else
                        {
                            time.track.utils.Shared.Log.Debug("Account, does not have service on cloud: " + parms[0]);
                            timetrackService service = new timetrackService(parms[0]);
                        }
                    }

                }
            }
            else
            {
                // Without cloud accounts, a single service with an empty id is polled.
                listServices.Add(new timetrackService(""));
            }

            // If any service lacks a connection string, `Start` returns before the timer is
            // created, so no client is polled.
            foreach (timetrackService ts in listServices)
            {
                if (ts.SqlConnectionString == "" || ts.SqlConnectionString == null)
                {
                    time.track.utils.Shared.Log.Debug(string.Format("client {0} does not have database or is invalid! ", ts.ClientId));
                    return;
                }
            }

            time.track.utils.Shared.Log.Debug("Starting " + startMode);
            // Aligns the first tick to second 0. At 12 seconds past the minute it sleeps 48 s; at
            // exactly 0 seconds it sleeps a full 60 s.
            int seconds = 60 - DateTime.Now.Second;


            time.track.utils.Shared.Log.Debug("Sleep for(seconds), to start at 0s: " + seconds);

            Thread.Sleep(seconds * 1000);

            // A due time of 0 fires the first check immediately after the sleep, then every 60000
            // ms on a thread-pool thread.
            Timer timer = new Timer(new TimerCallback(CheckStatus), autoEvent, 0, 60000);
            autoEvent.WaitOne();
            timer.Dispose();
        }

        private static void Stop()
        {
            autoEvent.Set();
        }
        public static void CheckStatus(Object stateInfo)
        {
            // One try wraps the whole loop, so an exception from one client's `Check` skips the
            // remaining clients for this tick; the next tick starts again from the first.
            try
            {
                foreach (timetrackService ts in listServices)
                {
                    if (ts.UseCloud)
                        time.track.utils.Shared.Log.Debug("check status of client: " + ts.ClientId);

                    
                    ts.Check();
                }
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error("", ex);
            }
        }


    }
}
