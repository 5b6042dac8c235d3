/*
 * Exposes one shared NLog logger, named "*", through Program.Log.
 */
using NLog;

namespace Caltetix.Model
{
    public class Program
    {
        static Logger _logger = LogManager.GetLogger("*");
        public static Logger Log { get { return _logger; } }
    }
}
