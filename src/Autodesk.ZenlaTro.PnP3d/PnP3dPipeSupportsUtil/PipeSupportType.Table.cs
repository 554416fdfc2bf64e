/*
 * The other half of PipeSupportType: the table of the support types that can be placed on an elbow,
 * or on other parts, by the name the catalog's support-type property uses.
 */
using System.Data;
using Autodesk.ZenlaTro.PnP3dPipeSupport;

namespace Autodesk.ZenlaTro.PnP3dPipeSupportsUtil
{
    public partial class PipeSupportType
    {
        protected static DataSet GetPipeSupportType(bool bForElbow)
        {
            SupportType[] types = bForElbow
                ? new[] { SupportType.eDummyLeg, SupportType.eBaseSupport, SupportType.eCustom }
                : new[] { SupportType.eSupport, SupportType.eTrapezeBar, SupportType.eVerticalSupport, SupportType.eCustom };
            DataTable table = new DataTable("PipeSupportType");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("SupportType", typeof(SupportType));
            foreach (SupportType type in types)
                table.Rows.Add(type.ToString().Substring(1), type);
            DataSet dataSet = new DataSet("PipeSupportTypes");
            dataSet.Tables.Add(table);
            return dataSet;
        }
    }
}
