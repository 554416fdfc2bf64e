// Stand-in for the plant application's 3D pipe support: a drawing entity made from part size
// properties.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnP3dObjects
{
    public partial class Support : Entity
    {
        private PartSizeProperties m_partSizeProperties;

        public virtual PartSizeProperties PartSizeProperties
        {
            get => m_partSizeProperties;
            set => SetField(ref m_partSizeProperties, value);
        }
    }
}
