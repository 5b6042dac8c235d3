using NLog;

namespace Caltetix.util
{
    /// <summary>
    /// Gives the whole app access to one shared NLog logger.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Created once when the type is first used and shared by every caller.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("*"); //assumes name of LogView.nlog config file like name of app

        public static Logger Log
        {
            get { return _logger; }
        }
    }
}
