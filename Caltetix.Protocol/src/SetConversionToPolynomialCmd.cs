namespace Caltetix.Protocol
{
    /// <summary>
    /// Sets the conversion on the datalogger to polynomial.
    /// </summary>
    public class SetConversionToPolynomialCmd : LoggerCommand
    {
        /// <summary>
        /// Sends only the polynomial conversion code.
        /// </summary>
        public SetConversionToPolynomialCmd() : 
            base(MessageProtocol.GetId(MessageProtocol.Cmds.SET_POLYNOMIAL_CONVERSION)){}
        #region required methods
        /// <summary>
        /// Returns the constructed string that represents the message to be sent to 
        /// or received from the datalogger.
        /// </summary>
        /// <returns></returns>
        public override string toString()
        {
            return GetId();
        }

        #endregion required methods

    }
}
