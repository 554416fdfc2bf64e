/*
 * Wraps an integer reason code as an event whose equality depends only on that code, so two events
 * with the same reason compare equal.
 */
namespace Autodesk.ZenlaTro.Windows
{
    public class ModelessEventBase
    {
        private int m_reason;

        public ModelessEventBase(int reason)
        {
            this.m_reason = reason;
        }

        public override bool Equals(object o)
        {
            ModelessEventBase ev = o as ModelessEventBase;
            return !(ev == null) && (ev.m_reason == this.m_reason);
        }

        public int Reason => this.m_reason;
    }
}
