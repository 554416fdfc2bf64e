/*
 * Keeps the criteria that decide which piping objects go into a single-line drawing, and tests
 * objects against them. There are five independent criteria: a flag, a set of object ids, a list
 * of (small, large) size pairs, a case-insensitive set of line numbers, and a map from property
 * name to accepted values. The Add, Remove and Clear methods edit each criterion, and MatchConfig
 * accepts an object as soon as the flag or any one match method succeeds. Serialize copies the
 * state into SerializableConfig, whose flat lists XmlSerializer can write. Deserialize reads that
 * back and rebuilds the pairs and the map by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public partial class PnPSingleLineConfig
    {
        /// <summary>
        /// When true, MatchConfig accepts every object and IsEmpty reports false, whatever the
        /// other criteria hold.
        /// </summary>
        protected bool m_bAllPiping;
        protected HashSet<MdObjectId> m_Selection;
        /// <summary>
        /// Each pair is (small, large): Serialize writes Item1 to SmallSizes and Item2 to
        /// LargeSizes. Tuple equality compares both items by value, so Contains and Remove match
        /// any tuple holding the same two numbers.
        /// </summary>
        protected List<Tuple<double, double>> m_Sizes;
        protected HashSet<string> m_LineNumbers;
        protected Dictionary<string, List<string>> m_Properties;

        public PnPSingleLineConfig()
        {
            m_bAllPiping = false;
            m_Selection = new HashSet<MdObjectId>();
            m_Sizes = new List<Tuple<double, double>>();
            // Line numbers compare ignoring case under the current culture, so adding "L-100"
            // after "l-100" leaves one entry, and MatchLineNumber finds either spelling.
            m_LineNumbers = new HashSet<string>(new StringEqualityIgnoreCase());
            // Maps a property name to its accepted values. Unlike line numbers, names are compared
            // with case. The add and remove methods keep every list non-empty and free of
            // duplicates.
            m_Properties = new Dictionary<string, List<string>>();
        }

        [return: MarshalAs(UnmanagedType.U1)]
		public bool IsEmpty()
		{
		    // The all-piping flag counts as a criterion on its own, so a config with only
		    // AllPiping set is not empty.
		    return !m_bAllPiping && !HasSelection() && !HasSizes() && !HasLineNumbers() && !HasProperties();
		}

        public void Clear()
        {
            m_bAllPiping = false;
            m_Selection.Clear(); GC.KeepAlive(this);
            m_Sizes.Clear(); GC.KeepAlive(this);
            m_LineNumbers.Clear(); GC.KeepAlive(this);
            m_Properties.Clear(); GC.KeepAlive(this);
        }

        public bool AllPiping
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get{ return m_bAllPiping; }
            [param: MarshalAs(UnmanagedType.U1)]
            set{ m_bAllPiping = value; }
        }

        public HashSet<MdObjectId> Selection
        {
            get{ return m_Selection; }
            // The setter replaces the set itself, so later AddSelection and RemoveSelection calls
            // act on the caller's set.
            set{ m_Selection = value; }
        }

        /// <summary>
        /// Ids already present are dropped by the set, and an empty sequence leaves the selection
        /// unchanged.
        /// </summary>
        public void AddSelection(IEnumerable<MdObjectId> value)
        {
            foreach(MdObjectId id in value)
            {
                m_Selection.Add(id);
            }
            GC.KeepAlive(this);
        }

        public void RemoveSelection(IEnumerable<MdObjectId> value)
        {
            foreach(MdObjectId id in value)
            {
                m_Selection.Remove(id);
            }
            GC.KeepAlive(this);
        }

        public void ClearSelection()
        {
            m_Selection.Clear(); GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasSelection()
        {
            bool bResult = m_Selection.Count > 0; GC.KeepAlive(this);
            return bResult;
        }

        public List<Tuple<double, double>> Sizes
        {
            get{ return m_Sizes; }
            set{ m_Sizes = value; }
        }

        /// <summary>
        /// A List does not drop duplicates itself, so this value check keeps each pair once.
        /// Deserialize adds pairs without this check.
        /// </summary>
        public void AddSize(Tuple<double, double> value)
        {
            if(!m_Sizes.Contains(value))
            {
                m_Sizes.Add(value);
            }
            GC.KeepAlive(this);
        }

        public void RemoveSize(Tuple<double, double> value)
        {
            m_Sizes.Remove(value);
            GC.KeepAlive(this);
        }

        public void ClearSizes()
        {
            m_Sizes.Clear(); GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasSizes()
        {
            bool bResult = m_Sizes.Count > 0; GC.KeepAlive(this);
            return bResult;
        }

        public HashSet<string> LineNumbers
        {
            get{ return m_LineNumbers; }
            // A replacement set keeps the comparer it was built with, not the case-insensitive one
            // set up in the constructor.
            set{ m_LineNumbers = value; }
        }

        public void AddLineNumber(string value)
        {
            m_LineNumbers.Add(value);
            GC.KeepAlive(this);
        }

        public void RemoveLineNumber(string value)
        {
            m_LineNumbers.Remove(value);
            GC.KeepAlive(this);
        }

        public void ClearLineNumbers()
        {
            m_LineNumbers.Clear(); GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasLineNumbers()
        {
            bool bResult = m_LineNumbers.Count > 0; GC.KeepAlive(this);
            return bResult;
        }

        public Dictionary<string, List<string>> Properties
        {
            get{ return m_Properties; }
            set{ m_Properties = value; }
        }

        /// <summary>
        /// Creates the name's list on first use, so a name always maps to at least one value. A
        /// repeated value for the same name is skipped.
        /// </summary>
        public void AddPropery(string name, string value)
        {
            List<string> values = null;
            if(m_Properties.TryGetValue(name, out values))
            {
                if(!values.Contains(value))
                {
                    values.Add(value);
                    GC.KeepAlive(this);
                }
            }
            else
            {
                values = new List<string>();
                m_Properties[name] = values;
                values.Add(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Removing the last value also removes the name, so HasProperties turns false once every
        /// value is gone. For example, removing "A" from {size: [A]} drops the size key entirely.
        /// An unknown name or value changes nothing.
        /// </summary>
        public void RemoveProperty(string name, string value)
        {
            List<string> values = null;
            if(m_Properties.TryGetValue(name, out values))
            {
                values.Remove(value);
                if(values.Count == 0)
                {
                    m_Properties.Remove(name);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Drops the name together with all its values.
        /// </summary>
        public void RemoveProperty(string name)
        {
            m_Properties.Remove(name);
            GC.KeepAlive(this);
        }

        public void ClearProperties()
        {
            m_Properties.Clear(); GC.KeepAlive(this);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasProperties()
        {
            bool bResult = m_Properties.Count > 0; GC.KeepAlive(this);
            return bResult;
        }

        /// <summary>
        /// Values are compared exactly and with case, through List.Contains.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasProperty(string name, string value)
        {
            List<string> values = null;
            if(m_Properties.TryGetValue(name, out values))
            {
                if(values.Contains(value)){ GC.KeepAlive(this); return true; }
            }
            return false;
        }

        /// <summary>
        /// XmlSerializer cannot write a Dictionary, and Tuple has no parameterless constructor. So
        /// the pairs and the map are split into parallel lists that are matched by index.
        /// </summary>
        public static void Serialize(Stream stream, PnPSingleLineConfig config)
        {
            SerializableConfig serializableConfig = new SerializableConfig();
            serializableConfig.AllPiping = config.m_bAllPiping;
            serializableConfig.Selection.AddRange(config.m_Selection);
            foreach(Tuple<double, double> size in config.m_Sizes)
            {
                serializableConfig.SmallSizes.Add(size.Item1);
                serializableConfig.LargeSizes.Add(size.Item2);
            }
            serializableConfig.LineNumbers.AddRange(config.m_LineNumbers);
            // Dictionary enumerates Keys and Values in the same order, so PropertyKeys[i] names
            // the list at PropertyValues[i].
            serializableConfig.PropertyKeys.AddRange(config.m_Properties.Keys);
            serializableConfig.PropertyValues.AddRange(config.m_Properties.Values);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SerializableConfig));
            xmlSerializer.Serialize(stream, serializableConfig);
        }

        public static PnPSingleLineConfig Deserialize(Stream stream)
        {
            // Starts from a fresh config, so a stream that does not yield a SerializableConfig
            // produces an empty config rather than null.
            PnPSingleLineConfig config = new PnPSingleLineConfig();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SerializableConfig));
            SerializableConfig serializableConfig = xmlSerializer.Deserialize(stream) as SerializableConfig;
            if(serializableConfig != null)
            {
                config.m_bAllPiping = serializableConfig.AllPiping;
                foreach(MdObjectId s in serializableConfig.Selection)
                {
                    config.m_Selection.Add(s);
                }
                // Pairs are rebuilt by index and stop at the shorter list. For example, SmallSizes
                // [2, 4, 6] with LargeSizes [1, 3] gives (2, 1) and (4, 3), and 6 is dropped.
                for(int i = 0; i < serializableConfig.SmallSizes.Count; ++i)
                {
                    if(i >= serializableConfig.LargeSizes.Count)
                    {
                        break;
                    }
                    config.m_Sizes.Add(new Tuple<double, double>(serializableConfig.SmallSizes[i], serializableConfig.LargeSizes[i]));
                }
                // Adding into the case-insensitive set merges entries that differ only in case.
                foreach(string s in serializableConfig.LineNumbers)
                {
                    config.m_LineNumbers.Add(s);
                }
                // Keys and value lists are paired the same way. A repeated key keeps the last list
                // read, because the indexer overwrites.
                for(int i = 0; i < serializableConfig.PropertyKeys.Count; ++i)
                {
                    if(i >= serializableConfig.PropertyValues.Count)
                    {
                        break;
                    }
                    config.m_Properties[serializableConfig.PropertyKeys[i]] = serializableConfig.PropertyValues[i];
                }
            }
            return config;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool MatchSelection(MdObjectId id)
        {
            // An empty selection matches nothing.
            bool result = HasSelection() && m_Selection.Contains(id);
            GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool MatchLineNumber(MdObjectId id)
        {
            // The object's line number tag is looked up only when line-number filtering is active.
            // A null or empty tag never matches.
            if(HasLineNumbers())
            {
                string lineNumber = GetLineNumberTag(id);
                if(!String.IsNullOrEmpty(lineNumber) && m_LineNumbers.Contains(lineNumber))
                {
                    GC.KeepAlive(this);
                    return true;
                }
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool MatchConfig(MdObjectId id)
        {
            // The checks run left to right and stop at the first success, so with AllPiping set no
            // per-object lookup is made.
            return m_bAllPiping || MatchSelection(id) || MatchLineNumber(id) || MatchSizes(id) || MatchProperties(id);
        }
    }

    /// <summary>
    /// Flat copy of the config for XmlSerializer, which fills these public read-write lists on
    /// load. SmallSizes with LargeSizes, and PropertyKeys with PropertyValues, are parallel lists
    /// paired by index.
    /// </summary>
    [Serializable]
    public class SerializableConfig
    {
        protected bool m_bAllPiping;
        protected List<MdObjectId> m_Selection;
        protected List<double> m_SmallSizes;
        protected List<double> m_LargeSizes;
        protected List<string> m_LineNumbers;
        protected List<string> m_PropertyKeys;
        protected List<List<string>> m_PropertyValues;

        public SerializableConfig()
        {
            m_bAllPiping = false;
            m_Selection = new List<MdObjectId>();
            m_SmallSizes = new List<double>();
            m_LargeSizes = new List<double>();
            m_LineNumbers = new List<string>();
            m_PropertyKeys = new List<string>();
            m_PropertyValues = new List<List<string>>();
        }

        public bool AllPiping
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get{ return m_bAllPiping; }
            [param: MarshalAs(UnmanagedType.U1)]
            set{ m_bAllPiping = value; }
        }

        public List<MdObjectId> Selection
        {
            get{ return m_Selection; }
            set{ m_Selection = value; }
        }

        public List<double> SmallSizes
        {
            get{ return m_SmallSizes; }
            set{ m_SmallSizes = value; }
        }

        public List<double> LargeSizes
        {
            get{ return m_LargeSizes; }
            set{ m_LargeSizes = value; }
        }

        public List<string> LineNumbers
        {
            get{ return m_LineNumbers; }
            set{ m_LineNumbers = value; }
        }

        public List<string> PropertyKeys
        {
            get{ return m_PropertyKeys; }
            set{ m_PropertyKeys = value; }
        }

        public List<List<string>> PropertyValues
        {
            get{ return m_PropertyValues; }
            set{ m_PropertyValues = value; }
        }
    }

    /// <summary>
    /// Comparer for the line number set. Equals uses a culture-sensitive, case-insensitive compare,
    /// and GetHashCode uses the current culture's case-insensitive hash, so strings that are equal
    /// ignoring case land in the same bucket.
    /// </summary>
    internal class StringEqualityIgnoreCase : IEqualityComparer<string>
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Equals([AllowNull] string s1, [AllowNull] string s2)
        {
            bool bResult = string.Compare(s1, s2, true) == 0;
            GC.KeepAlive(this);
            return bResult;
        }

        public virtual int GetHashCode(string s)
        {
            int nResult = StringComparer.CurrentCultureIgnoreCase.GetHashCode(s);
            GC.KeepAlive(this);
            return nResult;
        }
    }
}
