#region

using System;
using System.Collections.Generic;

#endregion

namespace Caltetix.Protocol.lc2.Response {
    /// <summary>
    /// The status reply of a single channel logger. Its six lines have the multiplexer logger's
    /// layout (0 memory pointers, 1 model, 2 scan interval, 3 logging, 4 log intervals, 5 monitor
    /// mode), so they are read by that parser; the model line is not used here.
    /// </summary>
    public class GetDataLoggerStatusResponse : lc2x4.Response.GetDataLoggerStatusResponse {
        /// <summary>
        /// A scan interval line that cannot be read throws, as in the multiplexer parser.
        /// </summary>
        public GetDataLoggerStatusResponse(List<String> responses)
            : base(responses) {
        }
    }
}
