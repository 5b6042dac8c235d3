/*
 * Picks and builds the concrete DataLogger for a logger configuration by switching on its Model
 * value, so callers receive the base type and never name a subclass. The TX model gets
 * DataLoggerLC2, LC4 gets DataLoggerLC2x4 and TXCD gets DataLoggerLC3, while LC1 and LC16 map to
 * the classes of the same name.
 */
namespace Caltetix.Model
{

    public class DataLoggerFactory
    {

        public static DataLogger createDataLogger(JallaNix.Workspace.Configuration.DataLoggerConfig configuration)
        {
            DataLogger dataLogger = null;
            Program.Log.Debug("CREATING DATA LOGGER");

            // A model with no matching case leaves dataLogger null, so callers get null back and
            // must check for it before use.
            switch (configuration.Model)
            {
                case JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels.LC1:
                    dataLogger = new DataLoggerLC1(configuration);
                    break;
                case JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels.TX:
                    Program.Log.Debug("CREATING DATA LOGGER LC2");
                    dataLogger = new DataLoggerLC2(configuration);
                    break;
                case JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels.LC4:
                    Program.Log.Debug("CREATING DATA LOGGER LC4");
                    dataLogger = new DataLoggerLC2x4(configuration);
                    break;
                case JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels.LC16:
                    dataLogger = new DataLoggerLCx16(configuration);
                    break;
                case JallaNix.Workspace.Models.DataLoggerModel.DataLoggerModels.TXCD:
                    dataLogger = new DataLoggerLC3(configuration);
                    break;
            }
            return dataLogger;
        }
    }
}
