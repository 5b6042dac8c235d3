using System;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Maps Cmds values to the short text codes the logger understands, by array position.
    /// </summary>
    public class MessageProtocol
    {
        private String commandCode = "ZZ";

        /// <summary>
        /// Position in this array must equal the matching Cmds value. Several codes repeat, so
        /// lookup by string returns the first match, and the connect code is empty.
        /// </summary>
        private static String[] _cmdStrings = 
        {
            "B", //backup user pointer
            "BR", //set baud rate
            "C", //get current clock
            "CS", //set clock
            "D", //display data arrays
            "DF", //date format
            "", //connect
            "E", //disconnect
            "E", //end comm
            "G", //set sensor info
            "ID", //get set id
            "LC", //set linear conversion
            "L", //log intervals
            "LE", //enable log intervals
            "LD", //disable log intervals
            "M", //get monitor status
            "ME", //set monitor enable
            "MD", //set monitor disable
            "MS", //memory status
            "N", //get next read time
            "NA", //get network address
            "NA", //set network address
            "NS", //get network status
            "NE", //set network enable
            "ND", //set network disable
            "PC", //set polynomial conversion
            "P", //get array pointer
            "P", //set array pointer
            "R", //reset memory
            "TR0", //reset trap count
            "RT", // get readings total
            "S", //get data logger status
            "SS", //get system status
            "SC", //get set scan interval
            "SP", //stop logging
            "ST", //start logging
            "SV", //get software version
            "TES", //run system test
            "TF", //get time format
            "TR", //get trap count
            "TR0", //clear trap count
            "WF", //memory wrap format
            "ss", //set array number display
            "UF", //update firmware
            "Á", //init firmware update
            "X", //get single read
            "ZZ" //invalid
        };
        #region COMMAND CODES
        /// <summary>
        /// Do not change enum order.
        /// Each enum must have the corresponding command code.
        /// </summary>
        public enum Cmds
        {
            BACKUP_USER_POINTER = 0,
            SET_BAUD_RATE,		//1
            GET_CURR_CLOCK,		//2
            SET_CLOCK,			//3
            DISPLAY_DATA_ARRAYS,//4
            DATE_FORMAT,		//5
            CONNECT,			//6
            DISCONNECT,			//7
            END_COMM,			//8
            SET_SENSOR_INFO,    //9
            GET_SET_ID,			//10
            SET_LINEAR_CONVERSION, //11
            GET_SET_LOG_INTERVALS,		//12
            SET_LOG_INTERVALS_ENABLE,	//13
            SET_LOG_INTERVALS_DISABLE,	//14
            GET_MONITOR_STATUS,			//15
            SET_MONITOR_ENABLE,			//16
            SET_MONITOR_DISABLE,		//17
            GET_MEMORY_STATUS,			//18
            GET_NEXT_READ_TIME,			//19
            GET_NETWORK_ADDRESS,		//20
            SET_NETWORK_ADDRESS,		//21
            GET_NETWORK_STATUS,			//22
            SET_NETWORK_ENABLE,			//23
            SET_NETWORK_DISABLE,		//24
            SET_POLYNOMIAL_CONVERSION,	//25
            GET_ARRAY_POINTER,			//26
            SET_ARRAY_POINTER,			//27
            RESET_MEMORY,				//28
            RESET_TRAP_COUNT,			//29
            GET_READINGS_TOTAL,		//30
            GET_DATALOGGER_STATUS,		//31
            GET_SYSTEM_STATUS,			//32
            GET_SET_SCAN_INTERVAL,		//33
            STOP_LOGGING,				//34
            START_LOGGING,				//35
            GET_SOFTWARE_VER,			//36
            RUN_SYSTEM_TEST,			//37
            GET_SET_TIME_FORMAT,		//38
            GET_TRAP_COUNT,				//39
            SET_TRAP_COUNT_0,			//40
            SET_WRAP_FORMAT,			//41
            SET_ARRAY_NUMBER_DISPLAY,	//42
            UPDATE_FIRMWARE,			//43
            INIT_FIRMWARE_UPDATE,	    //44
            GET_SINGLE_READ,            //45
            INVALID                     //46
        }
        #endregion COMMAND CODES
        #region constructors
        private MessageProtocol(String commandCode)
        {
            this.commandCode = commandCode;
        }

        private MessageProtocol(Cmds code)
        {
            _command = code;
        }

        private MessageProtocol(char commandCode)
        {
            this.commandCode = "";
            this.commandCode += commandCode.ToString();
        }

        private MessageProtocol(char[] commandArray)
        {
            commandCode = new String(commandArray);
        }
        #endregion constructors
        private Cmds _command = Cmds.INVALID;

        /// <summary>
        /// Method to get the enum of the command we are receiving from string.
        /// </summary>
        /// <param name="commandCode"></param>
        /// <returns></returns>
        public static Cmds getEnum(String commandCode)
        {
            int index = Array.IndexOf(_cmdStrings, commandCode);

            // The last entry is excluded so the invalid code itself never maps to a real command.
            if ((index < 0) || (!(index < _cmdStrings.Length - 1)))
            {
                Program.Log.Warn("CommandCode [" + commandCode + "] could not be translated.  Returning null");
                return Cmds.INVALID;
            }
            return (Cmds)index;
        }

        /// <summary>
        /// Plain index into the table; a value outside the enum's range throws.
        /// </summary>
        public static String GetId(Cmds code)
        {
            return _cmdStrings[(int)code];
        }
        /// <summary>
        /// Returns a string version of the command code
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            return commandCode;
        }

        /// <summary>
        /// Returns the actual character code
        /// </summary>
        /// <returns></returns>
        public String GetValue()
        {
            return commandCode;
        }
    }
}
