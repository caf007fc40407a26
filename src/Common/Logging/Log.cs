using log4net;

namespace SelraNia.Common.Logging
{
    /// <summary>
    /// Entry point to the server's logs; log4net is configured in Web.config.
    /// </summary>
    public static class Log
    {
        static Log()
        {
            log4net.Config.XmlConfigurator.Configure();
        }

        public static ILog ServerLog
        {
            get { return LogManager.GetLogger("SelraNia.Server"); }
        }

        public static ILog GetLog()
        {
            return ServerLog;
        }
    }
}
