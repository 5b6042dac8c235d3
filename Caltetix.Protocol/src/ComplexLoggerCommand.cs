using System;
using System.Collections.Generic;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    /// <summary>
    /// Base for commands whose reply spans several lines; each non-empty line is kept in arrival
    /// order in Responses instead of overwriting a single response.
    /// </summary>
    public abstract class ComplexLoggerCommand : LoggerCommand
    {
        List<String> _responses = new List<String>();
        #region constructor
        /// <summary>
        /// The constructor for all ComplexLoggerCommands.
        /// </summary>
        /// <param name="id"></param>
        protected ComplexLoggerCommand(String id) : base(id){}
        #endregion constructor

        #region required methods

        public List<String> Responses {
            get { return _responses; } 
        }
        /// <summary>
        /// This method is used to parse the new response if valid.
        /// </summary>
        /// <param name="response"></param>
        public override void SetResponse(String response)
        {
            Program.Log.Debug("ComplexLoggerCommand: " + response);
            // Null and empty lines are dropped, so blank separator lines never appear in
            // Responses.
            if (response != null && response.Length > 0)
                _responses.Add(response);
        }

        public bool IsMultilineResponseExpected{
            get { return true;}
        }

        /// <summary>
        /// After this call Responses returns null, and a later SetResponse on the same instance
        /// throws; create a new command rather than reusing one.
        /// </summary>
        public void ClearResponses()
        {
            _responses.Clear();
            _responses = null;
        }
        #endregion required methods
    }
}
