// Stand-in for the plant application's P&ID styles: named styles kept in a dictionary of the
// drawing. A style names the data class of what it draws; an asset style draws a symbol block
// and gives the default scale of a new asset.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Styles
{
    public class Style : DBObject
    {
        /// <summary>The key of the style dictionary in the drawing's named objects dictionary.</summary>
        public const string DictionaryName = "PnIDStyles";

        private string m_name;
        private string m_className;

        public string Name
        {
            get => m_name;
            set => SetField(ref m_name, value);
        }

        public string ClassName
        {
            get => m_className;
            set => SetField(ref m_className, value);
        }

        /// <summary>Puts the style into the drawing's style dictionary under its name.</summary>
        public static ObjectId Add(Database database, Style style)
        {
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                DBDictionary named = (DBDictionary)transaction.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForWrite);
                DBDictionary styles = new DBDictionary();
                if (named.Contains(DictionaryName))
                    styles = (DBDictionary)transaction.GetObject(named.GetAt(DictionaryName), OpenMode.ForWrite);
                else
                    named.SetAt(DictionaryName, styles);
                ObjectId id = styles.SetAt(style.Name, style);
                transaction.Commit();
                return id;
            }
        }
    }

    public class AssetStyle : Style
    {
        private double m_scaleFactor = 1.0;
        private ObjectId m_blockId;

        public double ScaleFactor
        {
            get => m_scaleFactor;
            set => SetField(ref m_scaleFactor, value);
        }

        /// <summary>The symbol block that an asset of this style inserts.</summary>
        public ObjectId BlockId
        {
            get => m_blockId;
            set => SetField(ref m_blockId, value);
        }
    }
}
