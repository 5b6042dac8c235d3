/*
 * Abstract base for objects under a project, with SetOrdinal publicly setting the position
 * CompareTo sorts by.
 */
using System;

namespace JallaNix.Workspace.Configuration {
    public abstract class ProjectChildConfig : BaseConfigObject {
        
        public ProjectChildConfig( String id, ConfigurationType type )
            : base( id, type ) {
        }

        public void SetOrdinal( int ord ) {
            OrdinalPosition = ord;
        }
    }
}
