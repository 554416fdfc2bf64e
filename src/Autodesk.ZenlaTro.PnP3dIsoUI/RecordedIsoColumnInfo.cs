/*
 * Holds one recorded report-table column: its table type, layout, group, header, alignment and
 * style. The constructor starts every text field as null, the layout as None and the table type as
 * FitResource, with both Specified flags false.
 */
using Autodesk.ZenlaTro.Iso.Data;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public class RecordedIsoColumnInfo
    {
        public TableType TableType { get; set; }
        public LayoutOption TableLayout { get; set; }
        public string GroupName { get; set; }
        public string ColumnHeaderName { get; set; }
        public string Alignment { get; set; }
        public string StyleName { get; set; }
        /// <summary>
        /// These flags are separate from the values they describe, and setting Alignment or
        /// StyleName never sets them.
        /// </summary>
        public bool AlignmentSpecified { get; set; }
        public bool StyleNameSpecified { get; set; }

        public RecordedIsoColumnInfo()
        {
            GroupName = null;
            TableType = TableType.FitResource;
            Alignment = null;
            ColumnHeaderName = null;
            TableLayout = LayoutOption.None;
            StyleName = null;
            AlignmentSpecified = false;
            StyleNameSpecified = false;
        }
    }
}
