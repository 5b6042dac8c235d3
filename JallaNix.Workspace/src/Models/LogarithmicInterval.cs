using System;

namespace JallaNix.Workspace.Models {
    /// <summary>
    /// One step of a logarithmic scan schedule: Iterations scans, each Length seconds apart.
    /// </summary>
    public class LogarithmicInterval {
        private int _length;
        private int _iterations;

        public LogarithmicInterval( int length, int iterations ) {
            _length = length;
            _iterations = iterations;
        }

        public int Length {
            get { return _length; }
        }

        public int Iterations {
            get { return _iterations; }
        }
    }
}
