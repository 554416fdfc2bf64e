/*
 * Reads and writes an attribute mapping file made of two sections: an ATTRIBUTES header followed
 * by attribute-property lines, and a BOM-ATTRIBUTES header followed by plain lines. Loading walks
 * the file one line at a time, carrying the current section from line to line. ATTRIBUTES lines
 * become ATRData objects, while BOM lines are kept as raw strings. The constructor loads
 * immediately, so it throws when the file is missing. Saving rebuilds the same layout from the two
 * tables and overwrites the file in UTF-8.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public class PnPIsoATRSettingsManager
    {
        /// <summary>
        /// Section state carried from one line to the next; BlankLine stops collecting until the
        /// next header.
        /// </summary>
        private enum ATRParseMode
        {
            eATRParseUndefined = -1,

            eATRParseCompleted = 0,

            eATRParseAttributes = 1,

            eATRParseBomAttributes = 2,

            eATRParseBlankLine = 3
        }

        public ArrayList ATRTable { get; private set; } = new ArrayList();

        public ArrayList BomAttributesTable { get; private set; } = new ArrayList();

        private readonly string m_ATRFilePath = string.Empty;

        private const string ATTRIBUTESTR = "ATTRIBUTES";
        private const string BOMATTRIBUTESSTR = "BOM-ATTRIBUTES";

        private readonly string m_isoType = string.Empty;


        public PnPIsoATRSettingsManager(string strATRFilePath, string isoType)
        {
            m_ATRFilePath = strATRFilePath;
            m_isoType = isoType;

            LoadATRSettings();
        }

        public void LoadATRSettings()
        {
            if (!File.Exists(m_ATRFilePath))
                throw new Exception("ATR File (" + m_ATRFilePath + ") does not exist on the system.");
            ATRTable.Clear();
            BomAttributesTable.Clear();

            using (StreamReader atrReader = new StreamReader(m_ATRFilePath, Encoding.UTF8))
            {
                if (atrReader == null)
                    throw new Exception("Unable to open the ATR File (" + m_ATRFilePath + ") for reading.");

                ParseLine(atrReader, ATRParseMode.eATRParseUndefined);
            }
        }



        /// <summary>
        /// Reads one line and recurses once per line until the end of the file. The flag returned
        /// with the mode is true only for a header line, so headers switch the section without
        /// being stored themselves.
        /// </summary>
        private void ParseLine(StreamReader atrReader, ATRParseMode mode)
        {
            string currentLine = atrReader.ReadLine()?.Trim();

            (ATRParseMode parseMode, bool valid) = GetParseMode(currentLine, mode);
            // Lines before the first header stay in the undefined mode and are skipped.
            if (parseMode == ATRParseMode.eATRParseAttributes && !valid)
            {
                ATRTable.Add(new ATRData(currentLine));
            }
            else if (parseMode == ATRParseMode.eATRParseBomAttributes && !valid)
            {
                BomAttributesTable.Add(currentLine);
            }
            else if (parseMode == ATRParseMode.eATRParseCompleted)
            {
              return;
            }
            ParseLine(atrReader, parseMode);
        }

        /// <summary>
        /// The caller trims each line, so whitespace-only lines count as blank. A line that is
        /// neither blank nor an exact, case-sensitive header keeps the previous mode. For example,
        /// after ATTRIBUTES the line "Attribute1 Tag" stays in that section, while a blank line
        /// ends it.
        /// </summary>
        private (ATRParseMode, bool) GetParseMode(string currentLine, ATRParseMode mode)
        {
            bool isValid = false;

            if (currentLine == null)
            {
                mode = ATRParseMode.eATRParseCompleted;
            }
            else if (string.IsNullOrEmpty(currentLine))
            {
                mode = ATRParseMode.eATRParseBlankLine;
            }
            else if (string.Equals(currentLine, ATTRIBUTESTR))
            {
                mode = ATRParseMode.eATRParseAttributes;
                isValid = true;
            }
            else if (string.Equals(currentLine, BOMATTRIBUTESSTR))
            {
                mode = ATRParseMode.eATRParseBomAttributes;
                isValid = true;
            }            
            return (mode, isValid);
        }

        public string IsoType
        {
            get
            {
                return m_isoType;
            }
        }

        public void DropUnSavedChanges()
        {
            LoadATRSettings();
        }

        public void SaveAllChanges()
        {
            StringBuilder atrBuilder = new StringBuilder();

            try
            {
                // ATTRIBUTES table
                if (ATRTable != null)
                {
                    // Headers and line order match what ParseLine expects, so a saved file loads
                    // back into the same tables.
                    atrBuilder.Append("ATTRIBUTES\r\n");

                    foreach (ATRData data in ATRTable)
                        data.Save(atrBuilder);

                    // The blank separator line is written only when a BOM section follows.
                    if (BomAttributesTable != null)
                        atrBuilder.Append("\r\n");
                }

                // BOM-ATTRIBUTES table
                if (BomAttributesTable != null)
                {
                    atrBuilder.Append("BOM-ATTRIBUTES\r\n");

                    foreach (string str in BomAttributesTable)
                        atrBuilder.Append(str + "\r\n");
                }
            }
            catch
            {
                return;
            }

            //Check if file is exists readonly attribute, if so remove it
            if ((File.GetAttributes(m_ATRFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                try
                {
                    File.SetAttributes(m_ATRFilePath, FileAttributes.Normal);
                }
                catch
                {
                    return;
                }
            }

            try
            {
                // Passing false overwrites the whole file rather than appending; a write error
                // reaches the caller, as the changes are not saved.
                using (StreamWriter sw = new StreamWriter(m_ATRFilePath, false, Encoding.UTF8))
                {
                    sw.Write(atrBuilder.ToString());
                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to write the ATR File (" + m_ATRFilePath + ").", ex);
            }
        }


    }
}
