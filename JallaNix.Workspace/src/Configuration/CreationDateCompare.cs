using System;
using System.Collections.Generic;
using System.Globalization;

namespace JallaNix.Workspace.Configuration {
    /// <summary>
    /// This class is used to sort a list of configurations by their creation date
    /// </summary>
    public class CreationDateCompare : IComparer<BaseConfigObject> {
        Int32 sortOrder = 1;

        public CreationDateCompare( Int32 order ) {
            sortOrder = order;
        }

        /// <summary>
        /// Compares hc2 to hc1, so order 1 sorts newest first and -1 sorts oldest first.
        /// </summary>
        public Int32 Compare( BaseConfigObject hc1, BaseConfigObject hc2 ) {
            return DateTime.ParseExact( hc2.DateCreated, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture ).CompareTo( DateTime.ParseExact( hc1.DateCreated, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture ) ) * sortOrder;
        }
    }
}
