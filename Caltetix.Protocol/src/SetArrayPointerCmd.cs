namespace Caltetix.Protocol
{
    /// <summary>
    /// Command the logger to set the pointer of a given array. Be SURE
    /// to understand what arrays to be affecting.
    /// </summary>
    public class SetArrayPointerCmd : LoggerCommand
    {
        /// <summary>
        /// Appended after the code; with the parameterless constructor it sends 0.
        /// </summary>
        private int _pointer = 0;

        public SetArrayPointerCmd() :
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_ARRAY_POINTER)){}

        public SetArrayPointerCmd(int pointer): this()
        {
            _pointer = pointer;
        }

        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            // For example pointer 250 gives the code followed by "250".
            return GetId() + _pointer;
        }

        public int Pointer
        {
            get { return _pointer; }
            set { _pointer = value; }
        }

    }
}
