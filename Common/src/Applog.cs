/*
 * Writes messages at info or error level to a single named log4net logger, which both methods look
 * up again on every call.
 */
using log4net;

namespace Common
{
    public class Applog
    {
        
        public static void Loginfo(string msg)
        {
            ILog log = LogManager.GetLogger("LJPlat");
            log.Info(msg);
        }
        public static void Logerr(string msg)
        {
            ILog log = LogManager.GetLogger("LJPlat");
            log.Error(msg);
        }
    }
}
