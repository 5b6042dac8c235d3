/*
 * Holds serial settings: the port name is fixed at construction, and the type is marked serial,
 * while baud rate, network address and the network flag may be set afterwards.
 */
using System;

using JallaNix.Workspace;
using JallaNix.Workspace.Configuration;

namespace Caltetix.Comm.Serial {
    public class SerialConnectionConfig : ConnectionConfig {
        private string  _port;
        /// <summary>
        /// Starts at the type default of zero, as the flag below starts false.
        /// </summary>
        private int     _networkAddress;
        private bool    _isNetworkEnabled;
        /// <summary>
        /// Stays zero until set, and nothing here checks that a set value is a usable rate.
        /// </summary>
        private int     _baudRate = 0;

        public SerialConnectionConfig( string port ) {
            connectionType  = ConnectionType.SERIAL;
            _port           = port;
        }///constructor

               
        public string Port {
            get {
                return _port;
            }//get
        }///port name

        
        public int BaudRate {
            get {
                return _baudRate;
            }//get
            set {
                _baudRate = value;
            }//set
        }///baud rate


        public int NetworkAddress {
            get {
                return _networkAddress;
            }//get
            set {
                _networkAddress = value;
            }//set
        }///network address


        public Boolean IsNetworkEnabled {
            get {
                return _isNetworkEnabled;
            }//get
            set {
                _isNetworkEnabled = value;
            }//set
        }///is network enabled


    }///class
}///namespace
