using System;

namespace JallaNix.Workspace.Conversions {
    /// <summary>
    /// How collected data is written: appended to the existing data file, to a new file, or to a
    /// new file that later collections append to. The configuration stores the member name.
    /// </summary>
    public class DataFileMode {
        public enum Type { APPEND, NEW, NEW_THEN_APPEND };
    }
}
