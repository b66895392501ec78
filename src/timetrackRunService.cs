/*
 * Hosts a single `timetrackService` as a Windows service. `SetTimeTrackService` supplies the
 * service and the stop event and must be called before `OnStart`/`OnStop`, which use both. A timer
 * calls the static `CheckStatus`, which runs `Check` on the shared instance and logs any
 * exception.
 */
using System;
using System.Threading;

namespace time.track
{
    class timetrackRunService : System.ServiceProcess.ServiceBase
    {
        protected ManualResetEvent m_shutdownEvent;
        private AutoResetEvent autoEvent;
        private Timer timer;

        public timetrackRunService()
        {
            
        }

        /// <summary>
        /// Static so the static `CheckStatus` can reach it; it is shared by all instances and
        /// replaced by `SetTimeTrackService`.
        /// </summary>
        private static timetrackService _timetrackService=new timetrackService("");
        public void SetTimeTrackService(timetrackService pTimetrackService,AutoResetEvent pAutoEvent)
        {
            _timetrackService = pTimetrackService;
            this.autoEvent = pAutoEvent;
            
        }
 
        protected override void OnStart(string[] args)
        {
            _timetrackService.SendToLog("ServiceMain(): OnStart ");

            // First check fires after 1 s, then every 60 s.
            timer = new Timer(new TimerCallback(CheckStatus), autoEvent, 1000, 60000 );
            m_shutdownEvent = new ManualResetEvent(false);
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            _timetrackService.SendToLog("ServiceMain(): OnStop ");
            // `autoEvent` is set here without a null check, so `SetTimeTrackService` must have
            // supplied it.
            m_shutdownEvent.Set();
            autoEvent.Set();
            base.OnStop();
        }

        protected void ServiceMain()
        {
            
            _timetrackService.SendToLog("ServiceMain(): ");
            // Sleeps to the next whole minute, e.g. 20 s at second 40, then blocks until
            // `autoEvent` is set and disposes its own timer.
            int seconds = 60 - DateTime.Now.Second;
    
            
            _timetrackService.SendToLog("Sleep for(seconds): "+seconds);

            Thread.Sleep(seconds*1000);  
            Timer timer = new Timer(new TimerCallback(CheckStatus), autoEvent, 1000, 60000);
            
            autoEvent.WaitOne();
            timer.Dispose();
        }
        

        public static void CheckStatus(Object stateInfo)
        {
            try
            {
                _timetrackService.Check();
     
            }
            catch (Exception ex)
            {
                time.track.utils.Shared.Log.Error("", ex);
            }
        }


    }
}
