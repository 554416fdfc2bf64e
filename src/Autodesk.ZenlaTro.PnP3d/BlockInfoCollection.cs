/*
 * Stores per-block records of a name, a port count and an image name, and saves or loads the whole
 * set as XML with XmlSerializer. AddBlockInfo inserts a record or updates one by exact,
 * case-sensitive name. The string indexer looks names up ignoring case. Only blockInfoList is
 * written to XML; the count and indexers are excluded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

/// <summary>
/// The XmlType attribute makes each list entry serialize as a block element.
/// </summary>
[System.Serializable()]
[System.Xml.Serialization.XmlType("block")]
public class BlockInfo
{
    public string name;
    public int portCnt;
    public string imageName;
    /// <summary>
    /// Empty strings instead of null keep the Equals calls in AddBlockInfo from failing on
    /// default-built records.
    /// </summary>
    public BlockInfo()
    {
        name = string.Empty;
        portCnt = 0;
        imageName = string.Empty;
    }
}

[System.Serializable()]
public class BlockInfoCollection
{
    public List<BlockInfo> blockInfoList;

    public BlockInfoCollection()
    {
        blockInfoList = new List<BlockInfo>();
    }

    /// <summary>
    /// Returns true when it appends a new name or changes the port count or image of a same-named
    /// record, and false when an identical record exists. Example: with {"V1",2,"a.png"} stored,
    /// adding {"V1",3,"a.png"} sets portCnt to 3 and returns true, and adding it again returns
    /// false.
    /// </summary>
    public bool AddBlockInfo(BlockInfo block)
    {
        int i = 0;
        bool bAdded = false;
        if (blockInfoList == null)
        {
            blockInfoList = new List<BlockInfo>();
            blockInfoList.Add(block);
            return true;
        }
        for (i = 0; i < blockInfoList.Count; i++)
        {
            if (blockInfoList[i].name.Equals(block.name))
            {
                if (!blockInfoList[i].portCnt.Equals(block.portCnt) ||
                    !blockInfoList[i].imageName.Equals(block.imageName))
                {
                    blockInfoList[i].portCnt = block.portCnt;
                    blockInfoList[i].imageName = block.imageName;
                    bAdded = true;
                }
                break;
            }
        }
        // The index equals Count only when the loop ran to the end without a break, meaning no
        // stored name matched.
        if (i == blockInfoList.Count)
        {
            blockInfoList.Add(block);
            bAdded = true;
        }
        return bAdded;
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public int Count
    {
        get
        {
            return blockInfoList.Count;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public BlockInfo this[string blockName]
    {
        get
        {
            BlockInfo retVal = null;
            for (int i = 0; i < Count; i++)
            {
                BlockInfo blk = blockInfoList[i];
                // The first match ignoring case wins, so "v1" finds a block stored as "V1"; a name
                // with no match returns null.
                if (string.Compare(blockName, blk.name, true) == 0)
                {
                    retVal = blk;
                    break;
                }
            }
            return retVal;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public BlockInfo this[int index]
    {
        get
        {
            BlockInfo retVal = null;
            // An out-of-range index returns null instead of throwing.
            if ((index < 0) || (index >= Count))
            {
                return retVal;
            }
            retVal = blockInfoList[index];
            return retVal;
        }
    }

    /// <summary>
    /// Returns false when the file cannot be written (a missing folder, a locked file), and true
    /// once it is written.
    /// </summary>
    public bool ToXml(string path)
    {
        try
        {
            XmlSerializer s = new XmlSerializer(typeof(BlockInfoCollection));
            TextWriter w = new StreamWriter(path);
            s.Serialize(w, this);
            w.Close();
        }
        catch (Exception e)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns null both when the file does not exist and when reading or parsing it throws.
    /// </summary>
    public static BlockInfoCollection FromXml(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        BlockInfoCollection o = null;
        try
        {
            XmlSerializer s = new XmlSerializer(typeof(BlockInfoCollection));
            using (TextReader r = new StreamReader(path))
            {
                o = (BlockInfoCollection)s.Deserialize(r);
            }
        }
        catch (Exception e)
        {
            return null;
        }
        return o;
    }
}
