/*
 * The other half of MdObjectId: the DWG filer reader that mirrors DwgOutFields, the typed values
 * that fit an Xrecord, and the XML reader that mirrors WriteXml.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataLinks;
using System;
using System.Xml;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public partial struct MdObjectId
    {
        /// <summary>
        /// Group code of an arbitrary handle. An Xrecord takes no code 5, so the handle goes there.
        /// </summary>
        private const int ArbitraryHandleCode = 320;

        /// <summary>
        /// Reads the five items DwgOutFields writes, in its order; the transform becomes identity.
        /// </summary>
        public void DwgInFields(DwgFiler filer)
        {
            m_xform = Matrix3d.Identity;
            int dwgId = filer.ReadInt32();
            Handle hnd = filer.ReadHandle();
            int subIndex = filer.ReadInt32();
            m_prjPartType = filer.ReadString();
            m_dwgGuid = filer.ReadString();
            m_prjObjectId = new PpObjectId(dwgId, hnd.Value, subIndex);
        }

        /// <summary>
        /// Drawing id, handle, sub-index, part type and GUID with codes 90/320/90/1/1, which an
        /// Xrecord accepts. The transform is not part of them.
        /// </summary>
        public TypedValue[] GetTypedValues()
        {
            TypedValue[] tva = new TypedValue[5];
            tva[0] = new TypedValue((int)DxfCode.Int32, m_prjObjectId.DwgId);
            tva[1] = new TypedValue(ArbitraryHandleCode, new Handle(m_prjObjectId.dbHandle));
            tva[2] = new TypedValue((int)DxfCode.Int32, m_prjObjectId.SubIndex);
            tva[3] = new TypedValue((int)DxfCode.Text, m_prjPartType);
            tva[4] = new TypedValue((int)DxfCode.Text, m_dwgGuid);
            return tva;
        }

        /// <summary>
        /// Reads what GetTypedValues gives: the first four items must carry its codes, and a fifth
        /// text item is the GUID. The handle is read as hexadecimal text.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
        public bool FromTypedValues( TypedValue[] typedValues )
        {
            m_xform = Matrix3d.Identity;
            if (    typedValues.Length < 4
                 || (int)DxfCode.Int32 != typedValues[0].TypeCode
                 || ArbitraryHandleCode != typedValues[1].TypeCode
                 || (int)DxfCode.Int32 != typedValues[2].TypeCode
                 || (int)DxfCode.Text != typedValues[3].TypeCode
               )
                return false;

            int dwgId = Convert.ToInt32(typedValues[0].Value);
            long dbHandle = Convert.ToInt64(typedValues[1].Value.ToString(), 16);
            int subIndex = Convert.ToInt32(typedValues[2].Value);
            m_prjPartType = Convert.ToString(typedValues[3].Value);
            m_prjObjectId = new PpObjectId(dwgId, dbHandle, subIndex);
            if (typedValues.Length >= 5 && (int)DxfCode.Text == typedValues[4].TypeCode)
                m_dwgGuid = typedValues[4].Value as string;
            return true;
        }

        /// <summary>
        /// Reads the attributes WriteXml writes (an empty string reads back as null, as the
        /// constructor leaves it) and moves the reader past the element.
        /// </summary>
        public void ReadXml( XmlReader reader )
        {
            int dwgId = Convert.ToInt32(reader.GetAttribute("dwgId"));
            long dbHandle = Convert.ToInt64(reader.GetAttribute("handle"));
            int subIndex = Convert.ToInt32(reader.GetAttribute("subIndex"));
            m_prjObjectId = new PpObjectId(dwgId, dbHandle, subIndex);
            m_prjPartType = NullIfEmpty(reader.GetAttribute("partType"));
            m_nonPrjDrawing = NullIfEmpty(reader.GetAttribute("nonPrjDwg"));
            m_dwgGuid = NullIfEmpty(reader.GetAttribute("dwgGuid"));
            m_xform = Matrix3d.Identity;
            if (null != reader.GetAttribute("x0"))
            {
                double[] elems = new double[16];
                for (int nIdx = 0; nIdx < 16; nIdx++)
                    elems[nIdx] = Convert.ToDouble(reader.GetAttribute("x" + nIdx.ToString()));
                m_xform = new Matrix3d(elems);
            }
            reader.Skip();
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
