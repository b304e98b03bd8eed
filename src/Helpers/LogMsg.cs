using System;
using log4net;

namespace Auth.API.Helpers
{
    /// <summary>
    /// Writes a failure of the named action to the log4net log.
    /// </summary>
    public static class LogMsg
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LogMsg));

        public static void Error(string actionName, Exception ex)
        {
            log.Error(actionName + ": " + ex?.Message, ex);
        }
    }
}
