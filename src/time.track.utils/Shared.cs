using System;
using log4net;
using log4net.Config;

namespace time.track.utils
{
    /// <summary>
    /// What the whole service shares: the log4net logger. log4net is configured from the
    /// application's config file (App.config, a console and a rolling file appender) once, before
    /// the first line is logged.
    /// </summary>
    public static class Shared
    {
        public static ILog Log { get; }

        static Shared()
        {
            XmlConfigurator.Configure();
            Log = LogManager.GetLogger("timetrackService");
        }
    }
}
