namespace Caltetix.Model
{

    public class DataLoggerLC1 : DataLoggerSingleChannel
    {

        /// <summary>
        /// Both tolerances are 5, half the value the other models use for data collection.
        /// </summary>
        private static int MAX_RESPONSE_INTERVAL_TOLERANCE = 5;
        private static int MAX_DATA_COLLECTION_INTERVAL_TOLERANCE = 5;

        public DataLoggerLC1(JallaNix.Workspace.Configuration.DataLoggerConfig config)
            : base(config)
        {
        }

        public override int getDataCollectionResponseTolerance()
        {
            return MAX_DATA_COLLECTION_INTERVAL_TOLERANCE;
        }

        public override int getCommandResponseTolerance()
        {
            return MAX_RESPONSE_INTERVAL_TOLERANCE;
        }

        // The LC1 has no battery, so we can't really do more than just check the readings, which is too late.
        // For now, we're always returning false here, with the hope that a run-time error will prevent
        // a reading that might be corrupted due to low battery.
        public override bool isBatteryVoltageLow()
        {
            bool isLowBatteryVoltage = false;

            return isLowBatteryVoltage;
        }

        /// <summary>
        /// Returning false tells callers this model cannot take a single on-demand reading.
        /// </summary>
        public override bool isSingleReadSupported()
        {
            return false;
        }

        /// <summary>
        /// Confirms the model by asking for the backup user pointer. Any user position above zero
        /// counts as an LC1, so a logger reporting zero fails the check.
        /// </summary>
        public override bool verifyModel()
        {
            Protocol.lc1.BackUpUserPointerCmd cmd = new Protocol.lc1.BackUpUserPointerCmd();
            sendMessageAndWait(cmd, getCommandResponseTolerance());

            Protocol.lc1.Response.BackupUserPointerCmdResponse response = cmd.getParsedResponse();
            int userCount = response.UserPosition;

            return userCount > 0;
        }


    }
}
