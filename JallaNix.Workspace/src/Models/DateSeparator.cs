using System;

namespace JallaNix.Workspace.Models {
    /// <summary>
    /// The separator written between the parts of an output date. types is indexed by Type.
    /// </summary>
    public class DateSeparator {
        public enum Type { DASH, FORWARD_SLASH, PERIOD, BLANK };

        public static string[] types = new string[] { "-", "/", ".", " " };
    }
}
