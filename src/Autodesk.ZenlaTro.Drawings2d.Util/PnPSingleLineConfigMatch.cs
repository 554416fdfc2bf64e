/*
 * The other half of PnPSingleLineConfig: the per-object tests that need the object's data. An
 * object's line number tag, nominal size and other property values are read from its row in the
 * current project's Piping data, found through PnPDwg2dUtil.PipingRowId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public partial class PnPSingleLineConfig
    {
        protected const string s_LineNumberTagProperty = "LineNumberTag";
        protected const string s_SizeProperty = "NominalDiameter";

        public string GetLineNumberTag(MdObjectId id)
        {
            return GetPropertyValue(id, s_LineNumberTagProperty);
        }

        /// <summary>
        /// Each size pair is a range from small to large; the object's nominal size must lie in
        /// one of them.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool MatchSizes(MdObjectId id)
        {
            if(!HasSizes())
                return false;
            double size;
            if(!double.TryParse(GetPropertyValue(id, s_SizeProperty), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                return false;
            return m_Sizes.Exists(range => range.Item1 <= size && size <= range.Item2);
        }

        /// <summary>
        /// True when one of the named properties has one of its accepted values, compared with case.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool MatchProperties(MdObjectId id)
        {
            foreach(KeyValuePair<string, List<string>> property in m_Properties)
            {
                string value = GetPropertyValue(id, property.Key);
                if(null != value && property.Value.Contains(value))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The property's value in the object's Piping row as text; null when the object has no
        /// row or its class no such property.
        /// </summary>
        protected static string GetPropertyValue(MdObjectId id, string propertyName)
        {
            int rowId = PnPDwg2dUtil.PipingRowId(id);
            if(rowId <= 0)
                return null;
            PnPRow row = PlantApplication.ProjectPart("Piping").DataLinksManager.GetPnPDatabase().GetRow(rowId);
            try
            {
                return Convert.ToString(row[propertyName], CultureInfo.InvariantCulture);
            }
            catch(ArgumentException)
            {
                return null;
            }
        }
    }
}
