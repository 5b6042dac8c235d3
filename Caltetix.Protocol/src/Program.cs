/*
 * Holds one shared NLog logger, named "*", which is read through Program.Log.
 */
using NLog;

namespace Caltetix.Protocol
{
	public class Program
	{
		private static Logger _logger = LogManager.GetLogger("*");
        public static Logger Log
        {
            get { return _logger; }
        }

	}
}
