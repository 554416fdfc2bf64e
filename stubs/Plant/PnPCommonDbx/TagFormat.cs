// Stand-in for the plant common tag tools: a class's tag format (the TagFormat attribute of its
// table in the piping part, or of the nearest base table), a format "[Prop]delim[Prop]delim…"
// split into fields, a tag split into field values by a format, a tag matched against a data row,
// and a class's display name from the project's string table.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.PnPCommonDbx
{
    public enum FormatSource
    {
        UserProperty,
    }

    public class FormatField
    {
        public string msPropertyName;
        public string msValue;
        public string msDelimiter;
        public FormatSource meSource;
    }

    public static class TagFormatHelper
    {
        /// <summary>The class's tag format, or "" when it has none.</summary>
        public static string GetTagFormatString(string className)
        {
            DataLinksManager dlm = DataLinksManager.GetManager("Piping");
            for (PnPTable table = dlm?.GetPnPDatabase().Tables[className]; table != null; table = table.BaseTable)
            {
                string format = table.GetTableAttributeValue("TagFormat");
                if (format != null)
                    return format;
            }
            return "";
        }
    }

    public class FormatToolsUtil
    {
        /// <summary>One field per bracketed property, with the text after it up to the next one as its delimiter.</summary>
        public FormatField[] Tokenize(string format)
        {
            List<FormatField> fields = new List<FormatField>();
            foreach (Match m in Regex.Matches(format ?? "", "\\[([^\\]]+)\\]([^\\[]*)"))
                fields.Add(new FormatField { msPropertyName = m.Groups[1].Value, msValue = "", msDelimiter = m.Groups[2].Value, meSource = FormatSource.UserProperty });
            return fields.ToArray();
        }

        /// <summary>
        /// The tag's value for each field in turn, each ending at the field's delimiter; the field
        /// whose delimiter is empty or missing from the rest takes the rest. "P-101" by
        /// "[Area]-[Number]" gives P and 101; an empty tag gives no values.
        /// </summary>
        public string[] TokenizeTagString(string tag, string format)
        {
            List<string> values = new List<string>();
            FormatField[] fields = Tokenize(format);
            int pos = 0;
            for (int i = 0; i < fields.Length && !string.IsNullOrEmpty(tag); i++)
            {
                string delimiter = fields[i].msDelimiter;
                int end = delimiter.Length == 0 ? -1 : tag.IndexOf(delimiter, pos, System.StringComparison.Ordinal);
                if (end < 0)
                {
                    values.Add(tag.Substring(pos));
                    break;
                }
                values.Add(tag.Substring(pos, end - pos));
                pos = end + delimiter.Length;
            }
            return values.ToArray();
        }

        /// <summary>
        /// The format's fields with their values: the data row's value of the field's property where
        /// the row's class has that property, else the tag's value for the field, else "".
        /// </summary>
        public FormatField[] TokenizeValueAgainstFormatString(string format, string tag, bool bUseRow, int rowId, DataLinksManager dlm)
        {
            FormatField[] fields = Tokenize(format);
            string[] tokens = TokenizeTagString(tag, format);
            PnPRow row = bUseRow ? dlm.GetPnPDatabase().GetRow(rowId) : null;
            for (int i = 0; i < fields.Length; i++)
            {
                if (row != null && row.m_table.AllColumns[fields[i].msPropertyName] != null)
                    fields[i].msValue = System.Convert.ToString(row[fields[i].msPropertyName], System.Globalization.CultureInfo.InvariantCulture);
                else if (i < tokens.Length)
                    fields[i].msValue = tokens[i];
            }
            return fields;
        }
    }

    public static class DisplayNames
    {
        /// <summary>The class's display name in the open project, or the class name.</summary>
        public static string FindTableName(string className)
        {
            string text = className;
            if (PlantApplication.CurrentProject != null)
                PlantApplication.CurrentProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.Classes, className, ref text);
            return text;
        }
    }
}
