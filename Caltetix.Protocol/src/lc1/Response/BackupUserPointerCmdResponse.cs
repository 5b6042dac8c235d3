using System;
using System.Collections.Generic;
using System.Linq;
using Caltetix.Protocol;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol.lc1.Response
{
    public class BackupUserPointerCmdResponse : LoggerCommand {
            /// <summary>
            /// -1 marks a value that was never parsed, either because the reply was null or because
            /// its token failed.
            /// </summary>
            private int _memoryStatus = -1;
            private int _outputPosition = -1;
            private int _userPosition = -1;
            //RT00008: Parse Backup pointer command response
            private List<String> _pointers = new List<string>();

        public BackupUserPointerCmdResponse()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.BACKUP_USER_POINTER)) {
        }

        //RT00008: Parse Backup pointer command response
        public BackupUserPointerCmdResponse(String response)
            : this()
        {
            // A null reply leaves all three values at -1.
            if (response == null) return;

            String separators = "  ";
            // Splits on spaces, so tokens must carry no inner spaces. Only tokens holding a colon
            // are kept, and their order sets which value each becomes.
            String[] pointers = response.Split (separators.ToCharArray());
            foreach (String pointer in pointers) {
                if (pointer.Contains (":")) {
                    _pointers.Add (pointer.Trim ());
                }
            }

            // Fixed order: first colon token is memory status, second output position, third user
            // position.
            _memoryStatus = getIntegerValue (0);
            _outputPosition = getIntegerValue (1);
            _userPosition = getIntegerValue (2);
        }

        //RT00008: Parse Backup pointer command response
        /// <summary>
        /// Gets the integer value from data sent by Pointer back up command.
        /// </summary>
        /// <returns>The integer value.</returns>
        /// <param name="index">The pointer index.</param>
        private int getIntegerValue(int index)
        {
            int value = -1;
            String token = "";

            // A missing token or non-numeric text is logged and yields -1, so one bad field never
            // stops the others being read.
            try {
                token = _pointers[index];
                value = Int32.Parse (token.Substring (token.IndexOf (":") + 1).Trim ());
            } catch (Exception e) {
                Program.Log.Error ("Error parsing array pointers: " + e.Message );
            }

            return value;
        }

        //RT00008: Parse Backup pointer command response
        public int MemoryStatus {
            get { return _memoryStatus; }
        }

        //RT00008: Parse Backup pointer command response
        public int OutputPosition {
            get { return _outputPosition; }
        }

        //RT00008: Parse Backup pointer command response
        public int UserPosition {
            get { return _userPosition; }
        }

        public override string toString() {
            return GetId();
        }
    }
}
