#region

using System;
using System.Collections.Generic;
using Caltetix.Protocol;

#endregion

namespace Caltetix.Protocol.lc2.Response {
    /// <summary>
    /// Checks the three line memory status reply: "Memory status: n", "Output position: n",
    /// "User position: n". Only a logger that knows the command gives this reply.
    /// </summary>
    public class GetMemoryStatusResponse : LoggerCommand {
        private static String[] LABELS = { "Memory status:", "Output position:", "User position:" };
        private bool _isValidResponse = false;

        /// <summary>
        /// Valid when the first three lines carry the three labels in order, each followed by an
        /// integer. Fewer lines, another order or a non-numeric value make it invalid.
        /// </summary>
        public GetMemoryStatusResponse(List<String> responses)
            : base(MessageProtocol.GetId(MessageProtocol.Cmds.GET_MEMORY_STATUS)) {
            if (responses == null || responses.Count < LABELS.Length) return;
            int value;
            for (int i = 0; i < LABELS.Length; i++) {
                String line = responses[i].Trim();
                if (!line.StartsWith(LABELS[i]) || !Int32.TryParse(line.Substring(LABELS[i].Length).Trim(), out value)) {
                    return;
                }
            }
            _isValidResponse = true;
        }

        public bool IsValidResponse {
            get { return _isValidResponse; }
        }

        public override string toString() {
            return GetId();
        }
    }
}
