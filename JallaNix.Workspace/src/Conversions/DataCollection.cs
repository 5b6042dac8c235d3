using System;

namespace JallaNix.Workspace.Conversions {
    /// <summary>
    /// What a collection downloads: ALL the logger's arrays or only NewData since the last
    /// collection. NONE means not set yet.
    /// </summary>
    public class DataCollection {
        public enum Type { NONE, ALL, NewData };
    }
}
