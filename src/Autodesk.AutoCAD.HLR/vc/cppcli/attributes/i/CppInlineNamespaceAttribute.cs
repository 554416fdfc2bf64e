/*
 * Assembly-level, repeatable attribute; the constructor receives a namespace name but holds no
 * state.
 */
namespace vc.cppcli.attributes.i {
    [System.AttributeUsageAttribute(System.AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : System.Attribute {
        
        public CppInlineNamespaceAttribute(string namespaceName) {
        }
    }
}
