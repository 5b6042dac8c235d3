/*
 * Base for every command and response: it holds the protocol id given at construction and the
 * latest reply text, which subclasses read back through GetResponse.
 */
using System;

namespace Caltetix.Protocol
{
    public abstract class LoggerCommand
    {
        private String id;
        private String response = "";

        protected LoggerCommand(string id)
        {
            this.id = id;
            
        }


        public abstract String toString();

        public String GetId()
        {
            return id;            
        }

        public String GetResponse()
        {
            return response;
        }

        /// <summary>
        /// Each call replaces the stored reply; debug logging is skipped for the
        /// display-data-arrays id.
        /// </summary>
        public virtual void SetResponse(String response)
        {
            if(id != MessageProtocol.GetId(MessageProtocol.Cmds.DISPLAY_DATA_ARRAYS))
                Program.Log.Debug("Setting Response in LoggerCommand: " + response);
            this.response = response;
        }

        /// <summary>
        /// After this, GetResponse returns null until SetResponse runs again.
        /// </summary>
        public void ClearResponse()
        {
            response = null;
        }
    }
}
