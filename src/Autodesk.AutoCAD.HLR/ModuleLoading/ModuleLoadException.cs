/*
 * Exception for a failed module load, carrying a message and an optional inner exception; the
 * Nested constant gives a fixed message text, and the protected constructor rebuilds serialized
 * instances.
 */
namespace ModuleLoading {
    [System.SerializableAttribute()]
    internal class ModuleLoadException : System.Exception {
        
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
        
        public ModuleLoadException(string message, System.Exception innerException) : 
                base(message, innerException) {
        }
        
        public ModuleLoadException(string message) : 
                base(message) {
        }
        
        protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
        }
    }
}
