namespace Autodesk.AutoCAD.HLR {
    /// <summary>
    /// Visibility code of an HLR result item, cast from the native engine's integer.
    /// </summary>
    public enum Visibility {
        kInvisible = 0,
        kVisible = 1,
    }
    
    public partial class AcMgHlrEngine {
        /// <summary>
        /// The engine wrapper holds no managed resources of its own.
        /// </summary>
        private void ReleaseManagedResources() {
        }
    }
}
