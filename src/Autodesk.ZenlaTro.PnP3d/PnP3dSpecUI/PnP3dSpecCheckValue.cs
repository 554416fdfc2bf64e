/*
 * Holds a flag for updating parts, a choice of long-description source and a list of items that
 * callers fill.
 */
using System.Collections;

namespace Autodesk.ZenlaTro.PnP3dSpecUI
{
    public class PnP3dSpecCheckValue
    {
        private bool m_bUpdatePartsEnabled;
        private LongDescType m_descType;
        /// <summary>
        /// Created empty in the constructor and exposed without a setter, so it is never null and
        /// callers fill it in place.
        /// </summary>
        private ArrayList m_item;

        public PnP3dSpecCheckValue(bool bUpdatePartsEnabled, LongDescType descType)
        {
            m_bUpdatePartsEnabled = bUpdatePartsEnabled;
            m_descType = descType;
            m_item = new ArrayList();
        }

        public bool IsUpdatePartsEnabled
        {
            get { return m_bUpdatePartsEnabled; }
            set { m_bUpdatePartsEnabled = value; }
        }


        public LongDescType DescriptionType
        {
            get { return m_descType; }
            set { m_descType = value; }
        }

        public ArrayList Items
        {
            get { return m_item; }
        }

    }

    public class LongDescType
    {
        /// <summary>
        /// The private constructor leaves FromSpec and FromPart as the only instances, so a value
        /// is identified by reference comparison.
        /// </summary>
        private LongDescType() { }

        public static LongDescType FromSpec = new LongDescType();
        public static LongDescType FromPart = new LongDescType();

    }
}
