/*
 * Shared base for the start and stop logging commands: by default it sends the id alone, parses
 * the stored reply as a StartLoggingResponse, and gives subclasses a check for colon-separated
 * time strings.
 */
using System;
using System.Linq;
using Caltetix.Protocol.Response;

namespace Caltetix.Protocol
{
    public abstract class LoggingCmd : LoggerCommand
    {
        private char[] colon = { ':' };
        protected LoggingCmd(string messageId)
            : base(messageId) { }

        public override string toString()
        {
            return GetId();
        }

        public StartLoggingResponse getParsedResponse()
        {
            return new StartLoggingResponse(GetResponse());
        }

        /// <summary>
        /// True only if no check fails: it needs a colon, at least four characters, a minute of two
        /// or more digits, an hour from 0 to 24 and a minute from 0 to 59, and it ignores parts
        /// after a second colon. Example: "12:30" gives true, "9:5" gives false on length, and
        /// "ab:cd" gives false through the FormatException.
        /// </summary>
        protected bool validateTimeEntry(string time)
        {
            bool validTime = true;
            if(!time.Contains(":"))
                validTime = false;
            else if(time.Length < 4)
                validTime = false;
            try
            {
                string[] timeParts = time.Split(colon);
                string hour = timeParts[0];
                string minute = timeParts[1];
                if(minute.Length < 2)
                    validTime = false;
                else
                {
                    int h = int.Parse(hour);
                    int m = int.Parse(minute);
                    if(h < 0 || h > 24 || m < 0 || m > 59)
                        validTime = false;
                } 
            
            }
            catch (FormatException) { 
                validTime = false;
            }
            catch(Exception){
                validTime = false;
            }
            return validTime;
        }
    }
}
