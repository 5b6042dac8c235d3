/*
 * Builds the backup-user-pointer logger command around an integer index, which defaults to 0. It
 * wraps the base reply in a BackupUserPointerCmdResponse, which reads three colon-separated values
 * from it, or -1 for any it cannot parse.
 */
using Caltetix.Protocol;
using Caltetix;

namespace Caltetix.Protocol.lc1 {
    public class BackUpUserPointerCmd : LoggerCommand {
        private int _bkpIdx = 0;

        public BackUpUserPointerCmd()
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.BACKUP_USER_POINTER)) {
        }

        public BackUpUserPointerCmd(int bckpIdx)
            : this() {
            _bkpIdx = bckpIdx;
        }

        public int Pointer { get { return _bkpIdx; } set { _bkpIdx = value; } }

        public override string toString() {
            // The index is appended as decimal text with no separator, so index 12 gives the id
            // immediately followed by 12.
            return GetId() + _bkpIdx;
        }

        //RT00004: Add ability to send command and return a parsed response
        public Response.BackupUserPointerCmdResponse getParsedResponse() {
            return new Caltetix.Protocol.lc1.Response.BackupUserPointerCmdResponse(GetResponse());
        }
    }
}
