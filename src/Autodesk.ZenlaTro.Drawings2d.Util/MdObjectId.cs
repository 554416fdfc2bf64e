/*
 * Builds a key for a plant object drawn in a 2D view from a PpObjectId, either a project part type
 * or a non-project drawing path, a drawing GUID and a block transform. The DWG and DXF filer
 * methods, the plain and extended-data TypedValue arrays and the XML writer all use the same field
 * order: drawing id, handle, sub-index, part type, GUID. A change to one layout must be matched in
 * its reader. The transform is reset to identity before each read, and only the typed-value and
 * XML writers store it, as 16 values after the first five, and only when it is not identity. The
 * non-project drawing path is written only to XML, and GetHashCode, IsNull and CompareTo branch on
 * whether the part type or that path is set.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PlantInstance;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.Drawings2d
{
    /// <summary>
    /// Simple struct that combines a PpObjectId with a PartType for
    /// converter intents. It also has a CompareTo function for sorting.
    /// </summary>
    [Serializable]
    public partial struct MdObjectId : System.IComparable<MdObjectId>, IXmlSerializable
    {
        #region Constructor

        /// <summary>
        /// Always leaves the non-project drawing path null, so an id built here takes the project
        /// branch in GetHashCode and CompareTo until the NonPrjDrawing setter assigns a path.
        /// </summary>
        public MdObjectId( PpObjectId ppObjectId, string prjPartType, Matrix3d xform, string dwgGuid )
        {
            m_prjObjectId = ppObjectId;
            m_prjPartType = (null == prjPartType) ? null : prjPartType;
            m_xform = xform;
            m_nonPrjDrawing = null;
            m_dwgGuid = (null == dwgGuid) ? null : dwgGuid;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The hash uses the drawing id, the low 16 bits of the handle and one of the two strings,
        /// but never the transform.
        /// </summary>
        public override int GetHashCode()
        {
            // Keeps only the low 16 bits of the handle; for example, handle 0x12345 gives 0x2345.
            int nMine = ((int)m_prjObjectId.dbHandle & 0xffff);
            // With DwgId 3 and the masked handle 0x2345, this gives 3 * 0x10000 + 0x2345 =
            // 0x32345.
            int nId = m_prjObjectId.DwgId * 0x10000 + nMine;
            // The GUID is mixed in only when a part type exists, and the non-project path only
            // when there is no part type, matching the branches CompareTo takes.
            if ( null != m_prjPartType )
            {
                nId = nId ^ m_prjPartType.GetHashCode();
                if( m_dwgGuid != null )
                    nId = nId ^ m_dwgGuid.GetHashCode();
            }
            else if ( null != m_nonPrjDrawing )
            {
                nId = nId ^ m_nonPrjDrawing.GetHashCode();
            }
            return nId;
        }

        /// <summary>
        /// Null value property.
        /// </summary>
        public bool IsNull
        {
            [return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
            get
            {
                // An id counts as set only when its PpObjectId is set and either a part type or a
                // non-project path is non-empty, so an id with an empty part type and no path is
                // null.
                bool isNullValue = true;
                if (    !m_prjObjectId.IsNull 
                     && (   !string.IsNullOrEmpty(m_prjPartType)
                         || !string.IsNullOrEmpty(m_nonPrjDrawing))
                   )
                {
                    isNullValue = false;
                }
                return isNullValue;
            }
        }

        #endregion

        #region Public properties

        public PpObjectId PrjObjectId { get { return m_prjObjectId; } }
        public string PrjPartType { get { return (null != m_prjPartType) ? m_prjPartType : null; } }
        public Matrix3d Xform { get { return m_xform; } }
        /// <summary>
        /// This setter is the only way to give an id a non-project drawing path, because the
        /// constructor and all readers leave this field untouched or null.
        /// </summary>
        public string NonPrjDrawing { get { return (null != m_nonPrjDrawing) ? m_nonPrjDrawing : null; } set { m_nonPrjDrawing = value; } }
        public string DwgGUID { get { return (null != m_dwgGuid) ? m_dwgGuid : null; } }

        #endregion

        /// <summary>
        /// Returns the project part of the current project that matches the PartType info
        /// </summary>
        /// <returns></returns>
        public Autodesk.ZenlaTro.ProjectManager.Project GetProject()
        {
            // Returns null when there is no part type, or when the current project has no part of
            // that name.
            Autodesk.ZenlaTro.ProjectManager.Project prj = null;
            if (!string.IsNullOrEmpty(m_prjPartType))
            {
                Autodesk.ZenlaTro.ProjectManager.PlantProject plantPrj = PlantApplication.CurrentProject;
                if (plantPrj.ProjectParts.Contains(m_prjPartType))
                    prj = plantPrj.ProjectParts[m_prjPartType];
            }
            return prj;
        }

        /// <summary>
        /// Out all the data members
        /// </summary>
        /// <param name="filer"></param>
        public void DwgOutFields(DwgFiler filer)
        {
            // Writes five items in a fixed order and omits the transform and non-project path, so
            // the matching reader must take exactly these items in this order.
            filer.WriteInt32(m_prjObjectId.DwgId);
            Handle hnd = new Handle(m_prjObjectId.dbHandle);
            filer.WriteHandle(hnd);
            filer.WriteInt32(m_prjObjectId.SubIndex);
            filer.WriteString(m_prjPartType);
            filer.WriteString(m_dwgGuid);
        }

        /// <summary>
        /// Uses the same order as DwgOutFields, each item tagged with a plain DXF group code, which
        /// DxfInFields checks item by item.
        /// </summary>
        public void DxfOutFields(DxfFiler filer)
        {
            filer.WriteInt32(DxfCode.Int32, m_prjObjectId.DwgId);
            Handle hnd = new Handle(m_prjObjectId.dbHandle);
            filer.WriteHandle(DxfCode.Handle, hnd);
            filer.WriteInt32(DxfCode.Int32, m_prjObjectId.SubIndex);
            filer.WriteString(DxfCode.Text, m_prjPartType);
            filer.WriteString(DxfCode.Text, m_dwgGuid);
        }

        /// <summary>
        /// Reads one single-item result buffer per field and checks its group code before reading
        /// the next. On the first mismatch, it pushes the item back and sets InvalidDxfCode on the
        /// filer, leaving any later fields unread.
        /// </summary>
        public void DxfInFields(DxfFiler filer)
        {
            // DXF data carries no transform, so any transform left over from earlier is replaced
            // by identity.
            m_xform = Matrix3d.Identity;

            ResultBuffer rb = filer.ReadResultBuffer();
            TypedValue[] tva = rb.AsArray();
            if (1 == tva.Length && (int)DxfCode.Int32 == tva[0].TypeCode)
            {
                int dwgId = Convert.ToInt32(tva[0].Value);
                rb = filer.ReadResultBuffer();
                tva = rb.AsArray();
                if (1 == tva.Length && (int)DxfCode.Handle == tva[0].TypeCode)
                {
                    long dbHandle = Convert.ToInt64(tva[0].Value.ToString(), 16);
                    rb = filer.ReadResultBuffer();
                    tva = rb.AsArray();
                    if (1 == tva.Length && (int)DxfCode.Int32 == tva[0].TypeCode)
                    {
                        int subIndex = Convert.ToInt32(tva[0].Value);
                        rb = filer.ReadResultBuffer();
                        tva = rb.AsArray();
                        if (1 == tva.Length && (int)DxfCode.Text == tva[0].TypeCode)
                        {
                            // The part type and object id are committed here, before the GUID is
                            // checked, so a bad GUID item still leaves them set while the GUID
                            // keeps its old value.
                            m_prjPartType = Convert.ToString(tva[0].Value);
                            PpObjectId ppobjId = new PpObjectId(dwgId, dbHandle, subIndex);
                            m_prjObjectId = ppobjId;
                            rb = filer.ReadResultBuffer();
                            tva = rb.AsArray();
                            if (1 == tva.Length && (int)DxfCode.Text == tva[0].TypeCode)
                            {
                                m_dwgGuid = Convert.ToString(tva[0].Value);
                            }
                            else
                            {
                                // Pushing the item back leaves it in the filer for the next
                                // reader, and the error status reports the bad group code.
                                filer.PushBackItem();
                                string[] args = new string[] { };
                                filer.SetError(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidDxfCode, null, args);
                            }
                        }
                        else
                        {
                            filer.PushBackItem();
                            string[] args = new string[] { };
                            filer.SetError(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidDxfCode, null, args);
                        }
                    }
                    else
                    {
                        filer.PushBackItem();
                        string[] args = new string[] { };
                        filer.SetError(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidDxfCode, null, args);
                    }
                }
                else
                {
                    filer.PushBackItem();
                    string[] args = new string[] { };
                    filer.SetError(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidDxfCode, null, args);
                }
            }
            else
            {
                filer.PushBackItem();
                string[] args = new string[] { };
                filer.SetError(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidDxfCode, null, args);
            }
        }

        #region TypedValues functions
        /// <summary>
        /// Stuff the data members into an array of typed values
        /// </summary>
        /// <param name="bWithXform">if true, write a transform if it is not identity</param>
        /// <returns>Array of typed values</returns>
        public TypedValue[] ToTypedValues( [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )] bool bWithXform)
        {
            // Five base items; with bWithXform set and a non-identity transform, there are 5 + 16
            // = 21. When bWithXform is false, the transform is never written.
            int nSize = 5;
            if( bWithXform )
            {
                // if transform is not identity, add 16 more values
                Matrix3d xformId = Matrix3d.Identity;
                nSize = (m_xform == xformId) ? nSize : 21;
            }
            TypedValue[] tva = new TypedValue[nSize];
            tva[0] = new TypedValue((int)DxfCode.Int32, m_prjObjectId.DwgId);
            Handle hnd = new Handle(m_prjObjectId.dbHandle);
            tva[1] = new TypedValue((int)DxfCode.Handle, hnd);
            tva[2] = new TypedValue((int)DxfCode.Int32, m_prjObjectId.SubIndex);
            tva[3] = new TypedValue((int)DxfCode.Text, m_prjPartType);
            tva[4] = new TypedValue((int)DxfCode.Text, m_dwgGuid);

            // The 21-item check is the only thing that decides whether the transform follows,
            // matching the exact-length test in FromExtendedTypedValues.
            if (nSize == 21)
            {
                double[] elems = m_xform.ToArray();
                for (int nIdx = 0; nIdx < 16; nIdx++)
                    tva[nIdx + 5] = new TypedValue((int)DxfCode.Real, elems[nIdx]);
            }

            return tva;
        }

        /// <summary>
        /// Retrieve the data members from an array of typed values
        /// </summary>
        /// <param name="typedValues"></param>
        /// <returns>true if successful</returns>
        [return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
        public bool FromExtendedTypedValues( TypedValue[] typedValues )
        {
            bool bSuccess = false;
            m_xform = Matrix3d.Identity;

            // Fewer than four items returns false with only the transform reset. The first four
            // must carry the extended-data codes; the plain DXF codes from ToTypedValues fail this
            // check.
            if (typedValues.Length >= 4)
            {
                if (    (int)DxfCode.ExtendedDataInteger32 == typedValues[0].TypeCode
                     && (int)DxfCode.ExtendedDataHandle == typedValues[1].TypeCode
                     && (int)DxfCode.ExtendedDataInteger32 == typedValues[2].TypeCode
                     && (int)DxfCode.ExtendedDataAsciiString == typedValues[3].TypeCode
                   )
                {
                    int dwgId = Convert.ToInt32(typedValues[0].Value);
                    // The handle is parsed as a hexadecimal string, for example "1A" becomes 26.
                    long dbHandle = Convert.ToInt64(typedValues[1].Value.ToString(), 16);
                    int subIndex = Convert.ToInt32(typedValues[2].Value);
                    m_prjPartType = Convert.ToString(typedValues[3].Value);
                    PpObjectId ppobjId = new PpObjectId(dwgId, dbHandle, subIndex);
                    m_prjObjectId = ppobjId;
                    bSuccess = true;
                }
                // The GUID at index 4 is read whenever its code matches, even if the first four
                // items were rejected.
                if (typedValues.Length >= 5)
                {
                    if ((int)DxfCode.ExtendedDataAsciiString == typedValues[4].TypeCode)
                    {
                        m_dwgGuid = Convert.ToString(typedValues[4].Value);
                    }
                    // A transform is read only from exactly 21 items; lengths 6 to 20 or above 21
                    // keep the identity transform.
                    if (typedValues.Length == 21)
                    {
                        double[] elems = new double[16];
                        for (int nIdx = 0; nIdx < 16; nIdx++)
                        {
                            // A non-real item among the 16 stops the read with the identity
                            // transform still in place, but it does not change the result already
                            // decided by the first four items.
                            if ((int)DxfCode.ExtendedDataReal != typedValues[nIdx + 5].TypeCode)
                                return bSuccess;
                            double db = Convert.ToDouble(typedValues[nIdx + 5].Value);
                            elems[nIdx] = db;
                        }
                        Matrix3d mtx3d = new Matrix3d(elems);
                        m_xform = mtx3d;
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Put the data members in an array of typed values
        /// </summary>
        /// <returns></returns>
        public TypedValue[] ToExtendedTypedValues()
        {
            // Unlike ToTypedValues, this always adds the 16 transform values when the transform is
            // not identity, giving the 21 items FromExtendedTypedValues expects.
            int nSize = 5;
            // if transform is not identity, add 16 more values
            Matrix3d xformId = Matrix3d.Identity;
            nSize = (m_xform == xformId) ? nSize : 21;
            TypedValue[] tva = new TypedValue[nSize];
            tva[0] = new TypedValue((int)DxfCode.ExtendedDataInteger32, m_prjObjectId.DwgId);
            Handle hnd = new Handle(m_prjObjectId.dbHandle);
            tva[1] = new TypedValue((int)DxfCode.ExtendedDataHandle, hnd);
            tva[2] = new TypedValue((int)DxfCode.ExtendedDataInteger32, m_prjObjectId.SubIndex);
            tva[3] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, m_prjPartType);
            tva[4] = new TypedValue((int)DxfCode.ExtendedDataAsciiString, m_dwgGuid);

            if (nSize == 21)
            {
                double[] elems = m_xform.ToArray();
                for (int nIdx = 0; nIdx < 16; nIdx++)
                    tva[nIdx + 5] = new TypedValue((int)DxfCode.ExtendedDataReal, elems[nIdx]);
            }

            return tva;
        }

        #endregion

        #region IXmlSerializable implementation
        /// <summary>
        /// Returning null follows the IXmlSerializable convention of supplying no inline schema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// Writes only attributes, so the caller must have the element open. Unlike the filer
        /// methods, this also writes the non-project path.
        /// </summary>
        public void WriteXml( XmlWriter writer )
        {
            writer.WriteAttributeString("dwgId", m_prjObjectId.DwgId.ToString());
            // The handle is written in decimal here, while the extended-data reader parses handles
            // as hexadecimal.
            writer.WriteAttributeString("handle", m_prjObjectId.dbHandle.ToString());
            writer.WriteAttributeString("subIndex", m_prjObjectId.SubIndex.ToString());
            writer.WriteAttributeString("partType", m_prjPartType);
            writer.WriteAttributeString("nonPrjDwg", m_nonPrjDrawing);
            writer.WriteAttributeString("dwgGuid", m_dwgGuid);
            Matrix3d xformId = Matrix3d.Identity;
            // Attributes x0 to x15 appear only for a non-identity transform, so their absence
            // means identity.
            if (m_xform != xformId)
            {
                double[] elems = m_xform.ToArray();
                for (int nIdx = 0; nIdx < 16; nIdx++)
                {
                    string name = "x" + nIdx.ToString();
                    writer.WriteAttributeString(name, elems[nIdx].ToString());
                }
            }
        }
        #endregion

        #region private and protected members

        /// <summary>
        /// PpObjectId portion
        /// </summary>
        private PpObjectId m_prjObjectId;
        /// <summary>
        /// Any part type for plant or mech.
        /// If empty, part is non-project part.
        /// </summary>
        private string m_prjPartType;
        /// <summary>
        /// full path to drawing, if non-project drawing.
        /// </summary>
        private string m_nonPrjDrawing;
        /// <summary>
        /// Transform for block references if needed
        /// </summary>
        private Matrix3d m_xform;
        /// <summary>
        /// DWG GUID if project Drawing
        /// </summary>
        private string m_dwgGuid;

        #endregion

        #region Operators

        /// <summary>
        /// Order of tests: only one side has a part type; part type; GUID when both sides have
        /// one; non-project path (none first); object id; then transform. Each later test runs
        /// only when the earlier ones tie or do not apply.
        /// </summary>
        public int CompareTo(MdObjectId other)
        {
            int nCompare = 0;
            if (null == other.m_prjPartType && null != m_prjPartType)
            {
                // we are greater than anything w/ no part type
                nCompare = 1;
            }
            else if( null == m_prjPartType && null != other.m_prjPartType )
            {
                // we are less than anything w/ a part type
                nCompare = -1;
            }
            else if(    (null != m_prjPartType)
                     && (0 != (nCompare = m_prjPartType.CompareTo( other.m_prjPartType ))))
            {
                // part types not equal, we are done.
            }
            else if (null != m_prjPartType && m_dwgGuid != null && other.m_dwgGuid != null && ((nCompare = m_dwgGuid.CompareTo(other.m_dwgGuid)) != 0))
            {
                // DWG GUID values not equal, we are done.
            }
            else if(    (null == m_prjPartType)
                     && (0 != (nCompare = string.Compare( m_nonPrjDrawing, other.m_nonPrjDrawing ))))
            {
                // non-project drawing paths not equal, we are done.
            }
            else if( 0 == (nCompare = m_prjObjectId.CompareTo( other.m_prjObjectId )) && !other.m_xform.Equals(m_xform))
            {
                // Equal object ids with different transforms are ordered by the first differing
                // value. Only an equal transform yields 0.
                double[] mine = m_xform.ToArray(), theirs = other.m_xform.ToArray();
                for (int i = 0; 0 == nCompare && i < 16; i++)
                    nCompare = mine[i].CompareTo(theirs[i]);
            }
            return nCompare;
        }
        #endregion
    }
}
