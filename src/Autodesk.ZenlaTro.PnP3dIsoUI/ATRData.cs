/*
 * Holds one line of an attribute mapping file, an attribute name followed by the property that
 * fills it, plus the drawing placement data used while the mapping is edited. Parsing and Save are
 * inverses: Save writes the name, a space and the property, and the string constructor splits them
 * back apart.
 */
using System;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public class ATRData
    {
        #region Constants
        private const string SEPARATOR = " ";
        private const string ATTRIBUTE = "Attribute";
        #endregion

        #region Constructor
        /// <summary>
        /// The first space-separated token becomes the attribute name and everything after it,
        /// trimmed, becomes the property. For example, "Attribute3 Line Number" gives Attribute3
        /// and "Line Number". With fewer than two tokens both stay null.
        /// </summary>
        public ATRData(string parseString)
        {
            string[] ss = parseString.Split(' ');

            if (ss.Length < 2)
                return;

            Attribute = ss[0];
            Property = parseString.Substring(Attribute.Length).Trim();
        }

        public ATRData()
        {
        }

        public ATRData(int attId)
        {
            Attribute = ATTRIBUTE + attId.ToString();
        }

        /// <summary>
        /// Copies everything except the attribute name, which is rebuilt from attId.
        /// </summary>
        public ATRData CloneWithNewAttributeId(int attId)
        {
            return new ATRData(attId)
            {
                Property = Property,
                DisplayName = DisplayName,
                Height = Height,
                Id = Id,
                Position = Position,
                Justify = Justify,
                TextStyleId = TextStyleId
            };
        }
        #endregion

        #region Instance methods
        public void Save(StringBuilder builder)
        {
            String str = Attribute + SEPARATOR + Property;

            builder.Append(str + "\r\n");
        }
        #endregion

        #region Runtime properties
        public Point3d Position
        {
            get;
            set;
        }
        public ObjectId Id
        {
            get;
            set;
        } = ObjectId.Null;
        public double Height
        {
            get;
            set;
        }
        public ObjectId TextStyleId
        {
            get;
            set;
        } = ObjectId.Null;
        public AttachmentPoint Justify
        {
            get;
            set;
        } = AttachmentPoint.BaseLeft;
        #endregion

        #region Set/Get Properties
        public string Attribute
        {
            get;
            set;
        }
        public string Property
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }
        public int AttributeId
        {
            get
            {
                // Removes every occurrence of the word Attribute and parses the remainder, so
                // Attribute3 gives 3; int.Parse throws if what remains is not an integer.
                return int.Parse(Attribute.Replace(ATTRIBUTE, ""));
            }
        }
        #endregion
    }
}
