/*
 * Extends ModuleLoadException with a second, nested exception kept beside the primary inner
 * exception. It round-trips that exception through serialization under the key NestedException and
 * prints both exceptions in one framed report.
 */
namespace ModuleLoading {
    [System.SerializableAttribute()]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException {
        
        /// <summary>
        /// Slots: 0 is the type name, 1 the message, 2 the inner exception text and 3 the nested
        /// exception text; each exception text sits between start and end marker lines.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        
        private System.Exception m_nestedException;
        
        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : 
                base(message, innerException) {
            this.NestedException = nestedException;
        }
        
        protected ModuleLoadExceptionHandlerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
            // Reads back the value that GetObjectData stored under the same key; the two key
            // strings must match, or GetValue throws SerializationException.
            this.NestedException = ((System.Exception)(info.GetValue("NestedException", typeof(System.Exception))));
            System.GC.KeepAlive(this);
        }
        
        public System.Exception NestedException {
            get {
                return this.m_nestedException;
            }
            set {
                this.m_nestedException = value;
            }
        }
        
        public override string ToString() {
            string innerText = null;
            string nestedText = default(string);
            string formatted = null;
            // A missing exception becomes an empty string, so the report keeps its markers with
            // nothing between them; for example, no nested exception gives an empty block between
            // the nested start and end lines.
            innerText = ((this.InnerException != null) ? this.InnerException.ToString() : System.String.Empty);
            nestedText = ((null != this.NestedException) ? this.NestedException.ToString() : System.String.Empty);
            formatted = System.String.Format(formatString, new object[] {
                        this.GetType(),
                        ((null != this.Message) ? this.Message : System.String.Empty),
                        ((null != innerText) ? innerText : System.String.Empty),
                        ((null != nestedText) ? nestedText : System.String.Empty)});
            System.GC.KeepAlive(this);
            return formatted;
        }
        
        [System.Security.SecurityCriticalAttribute()]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            base.GetObjectData(info, context);
            // Stored with type Exception so that the deserializing constructor can read it back as
            // the same type.
            info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
            System.GC.KeepAlive(this);
        }
        
    }
}
