/*
 * Exception with no message or inner exception, having only a default constructor plus the
 * protected constructor that serialization uses to rebuild it.
 */
namespace ModuleLoading {
    [System.SerializableAttribute()]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception {
        
        public OpenMPWithMultipleAppdomainsException() {
        }
        
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
        }
    }
}
