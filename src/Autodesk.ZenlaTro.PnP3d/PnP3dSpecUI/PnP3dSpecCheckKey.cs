/*
 * Builds the key that groups spec check results. Two keys are equal only when part family id, spec
 * name and spec description all match, and the hash is built from the same three strings, so the
 * key works in a Dictionary. UpdateCheckResults makes one key per result item and uses it to
 * collect every item that shares these three values. A null description is read back as an empty
 * string, so a key made with a null description equals one made with an empty description.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnP3dSpecUI
{
    /// <summary>
    /// A key for identifying 3d Spec Check items, that is, parts whose size value are different from the specification.
    /// Uses the PartFamilyId, SpecName and SpecDescription as the identifier.
    /// </summary>
    public class PnP3dSpecCheckKey
    {
        /// <summary>
        /// Creates a new instance of a PnP3dSpecCheckKey obect.
        /// </summary>
        public PnP3dSpecCheckKey()
        {
            // The default key holds empty strings, so it compares and hashes without meeting
            // nulls, and ToString returns an empty string.
            m_strPartFamilyId = String.Empty;
            m_strSpecName = String.Empty;
            m_specDescription = String.Empty;
        }

        /// <summary>
        /// Creates a new instance of a PnP3dSpecCheckKey initialized with
        /// the template part familyId.
        /// </summary>
        public PnP3dSpecCheckKey(string familyId, string specName, string specDescripton)
        {
            m_strPartFamilyId = familyId;
            m_strSpecName = specName;
            m_specDescription = specDescripton;
        }

        /// <summary>
        /// Gets or sets the template part familyId that is used as a key.
        /// </summary>
        public string PartFamilyId
        {
            get { return m_strPartFamilyId; }
            set { m_strPartFamilyId = value; }
        }

        /// <summary>
        /// The name of the specification.
        /// </summary>
        public string SpecName
        {
            get { return m_strSpecName; }
            set { m_strSpecName = value; }
        }

        /// <summary>
        /// Description of the specification.
        /// </summary>
        public string SpecDescription
        {
            get
            {
                // Null is mapped to empty here because Equals and GetHashCode read this property
                // rather than the field, so null and empty descriptions count as the same value.
                if (m_specDescription == null)
                    return String.Empty;

                return m_specDescription;
            }
            set { m_specDescription = value; }
        }

        /// <summary>
        /// Overrides ToString() to return the part family id.
        /// </summary>
        public override string ToString()
        {
            // Only the family id is returned; spec name and description are left out, so two keys
            // that are not equal can print the same text.
            if (m_strPartFamilyId != null && m_strPartFamilyId.Length > 0)
            {
                return m_strPartFamilyId;
            }
            return String.Empty;
        }

        /// <summary>
        /// Override the Equals method
        /// </summary>
        public override bool Equals(object o)
        {
            // Keys match only if o is an instance of this key's runtime type and all three strings
            // are equal by ordinal, case-sensitive comparison; for example ("F1", "CS300", "Desc")
            // and ("F1", "CS300", "desc") are different keys.
            return (this.GetType().IsInstanceOfType(o)) ? ((PnP3dSpecCheckKey)o).m_strPartFamilyId.Equals(m_strPartFamilyId) &&
                                            ((PnP3dSpecCheckKey)o).m_strSpecName.Equals(m_strSpecName) &&
                                            ((PnP3dSpecCheckKey)o).SpecDescription.Equals(SpecDescription) : false;
        }

        /// <summary>
        /// Override the GetHashCode method
        /// </summary>
        public override int GetHashCode()
        {
            // Sums the hashes of the same three values Equals compares, so equal keys always land
            // in the same bucket; because addition ignores order, keys with name and description
            // swapped hash alike but still differ under Equals.
            int hashCode = SpecDescription.GetHashCode() + m_strSpecName.GetHashCode();
            return m_strPartFamilyId.GetHashCode() + hashCode;
        }

        #region Instance fields
        private String m_strPartFamilyId;
        private String m_strSpecName;
        private String m_specDescription;
        #endregion
    }
}
