/*
 * Holds the settings for one sub-palette button as four private fields exposed through properties.
 * Both constructors and every string setter store a string only if it is non-null and non-empty,
 * so each string field keeps its previous value, starting as empty, when given null or empty.
 */
namespace Autodesk.ZenlaTro.PnIDGUIUtil
{
    public class SubPaletteItem
    {
        /// <summary>
        /// Has no initializer and neither constructor sets it, so it stays null until ImageData is
        /// assigned.
        /// </summary>
        byte[] m_arrImagedata;
        string m_sClassName = string.Empty;
        string m_sImagePath = string.Empty;
        string m_sDisplayName = string.Empty;

        /// <summary>
        /// initializes a new instance of the <see cref="SubPaletteItem"/> class.
        /// </summary>
        public SubPaletteItem()
        {
            m_sClassName = string.Empty;
            m_sImagePath = string.Empty;
            m_sDisplayName = string.Empty;
        }

        /// <summary>
        /// initializes a new instance of the <see cref="SubPaletteItem"/> class.
        /// </summary>
        /// <param name="sClassName">classname of the sub paltette object class</param>
        /// <param name="sImagePath">path containing the icon file</param>
        public SubPaletteItem(string sClassName, string sImagePath)
        {
            // A null or empty class name leaves both ClassName and DisplayName empty. Otherwise
            // the display name starts as a copy of the class name, so ("Pump", path) shows "Pump"
            // until DisplayName is set separately.
            if (!string.IsNullOrEmpty(sClassName))
            {
                m_sClassName = sClassName;
                m_sDisplayName = sClassName;
            }
            if (!string.IsNullOrEmpty(sImagePath))
            {
                m_sImagePath = sImagePath;
            }
        }

        /// <summary>
        /// property to represent the class name of the object, this class will be used to instantiate instance of the
        /// corresponding object class, also used to name the Model Item in the project browser pane
        /// </summary>
        public string ClassName
        {
            get
            {
                return m_sClassName;
            }
            set
            {
                // Null or empty is ignored rather than clearing the field, so once set, the class
                // name cannot be reset to empty through this setter.
                if (!string.IsNullOrEmpty(value))
                    m_sClassName = value;
            }
        }

        /// <summary>
        /// property to represent the display name of the object, this class will be used to name the subpalette  button in UI
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_sDisplayName;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    m_sDisplayName = value;
            }
        }

        /// <summary>
        /// property to represent the image file path to the 32x32 bmp file
        /// </summary>
        public string ImagePath
        {
            get
            {
                return m_sImagePath;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    m_sImagePath = value;
            }
        }

        /// <summary>
        /// READ/WRITE property for the image bitmap for this item
        /// </summary>
        public byte[] ImageData
        {
            get { return m_arrImagedata; }
            // Unlike the string setters, this stores whatever reference it is given, null
            // included.
            set { m_arrImagedata = value; }
        }
    }
}
