/*
 * Three empty marker classes, each with only a public parameterless constructor and no members or
 * state.
 */
namespace vc.cppcli.modopts {
    internal class IsChar16_t {
        
        public IsChar16_t() {
        }
    }
}

namespace vc.cppcli.modopts {
    internal class IsChar32_t {
        
        public IsChar32_t() {
        }
    }
}

namespace vc.cppcli.modopts {
    internal class IsChar8_t {
        
        public IsChar8_t() {
        }
    }
}
