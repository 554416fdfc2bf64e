/*
 * Declares an internal serializable exception type whose constructors hand their arguments to
 * System.Exception and add no state.
 */
namespace ModuleLoading {
    /// <summary>
    /// Plain exception type that uses the base System.Exception constructors unchanged.
    /// </summary>
    [System.SerializableAttribute()]
    internal class Exception : System.Exception {
        
        public Exception(string message, System.Exception innerException) : 
                base(message, innerException) {
        }
        
        public Exception(string message) : 
                base(message) {
        }
        
        /// <summary>
        /// Deserialization calls this constructor to rebuild the base message and inner exception.
        /// </summary>
        protected Exception(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
        }
    }
}
