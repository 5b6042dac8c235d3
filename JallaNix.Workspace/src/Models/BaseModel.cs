using System;

namespace JallaNix.Workspace.Models {
    /// <summary>
    /// Common base of the run-time models (data loggers and sensors) built from the workspace
    /// configuration.
    /// </summary>
    [Serializable]
    public class BaseModel {
    }
}
