/*
 * Keeps a two-way link between model objects and the drawing entities that represent them, so
 * either side can be found from the other. Set, Remove and Clear update both dictionaries
 * together, and every reader rebuilds both from the forward map's entries. The same pairs can be
 * written and read as DWG filer fields, as DXF groups, or as a flat result buffer for XData. Each
 * reader clears the maps before loading, so a read replaces the contents instead of merging into
 * them. The two list properties return copies of the keys taken at the moment they are read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DbxDb = Autodesk.AutoCAD.DatabaseServices;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using TypedValue = Autodesk.AutoCAD.DatabaseServices.TypedValue;

namespace Autodesk.ZenlaTro.Drawings2d
{

//! <summary>
//!This class provides for mapping between Model Space information and the 
//!corresponding representation in DWG Paper Space.
//! <seealso cref="T:DwgView"/>
//! </summary>
    internal class DwgMap
    {
        /// <summary>
        /// Forward map from model object to drawing entity; the writers all serialize from this
        /// map, so it defines which pairs persist.
        /// </summary>
        protected Dictionary<MdObjectId, ObjectId> m_mdlEntToDwgRep;
        /// <summary>
        /// Reverse map kept in step with the forward map so a drawing entity can be traced back to
        /// its model object without a search.
        /// </summary>
        protected Dictionary<ObjectId, MdObjectId> m_dwgRepToMdlEnt;
	//! <summary>
	//!This ctor sets up the maps.
	//!</summary>
        public DwgMap()
        {
            this.m_mdlEntToDwgRep = new Dictionary<MdObjectId, ObjectId>();
            this.m_dwgRepToMdlEnt = new Dictionary<ObjectId, MdObjectId>();
        }
	//! <summary>
	//! This method is provided to access a DWG representation when the corresponding Model entity is known.
	//! </summary>
        public ObjectId LookUp(ref MdObjectId modelEntityId)
        {
            // On a miss TryGetValue leaves the default ObjectId, so an unknown model object yields
            // a null id instead of throwing.
            ObjectId dwgRepId = new ObjectId();
            this.m_mdlEntToDwgRep.TryGetValue(modelEntityId, out dwgRepId);
            System.GC.KeepAlive(this);
            return dwgRepId;
        }
	//! <summary>
	//! This method is provided to access a Model entity when the DWG representation is known.
	//! </summary>
        public MdObjectId LookUp(ObjectId dwgRepId)
        {
            MdObjectId mdlEntId = new MdObjectId();
            m_dwgRepToMdlEnt.TryGetValue(dwgRepId, out mdlEntId);
            System.GC.KeepAlive(this);
            return mdlEntId;
        }
	//! <summary>
	//! This method is provided t establish the mapping between a Model entity and it corresponding 
	//! representation in DWG space.
	//!</summary>
        public void Set(ref MdObjectId modelEntityId, ObjectId dwgRepId)
        {
            // Calling Set again for the same model object, or for the same drawing entity, first
            // drops the old pair both ways, so each side maps to one entry of the other.
            MdObjectId mdlEntId;
            Remove(ref modelEntityId);
            if (m_dwgRepToMdlEnt.TryGetValue(dwgRepId, out mdlEntId))
                Remove(ref mdlEntId);
            this.m_mdlEntToDwgRep[modelEntityId] = dwgRepId;
            this.m_dwgRepToMdlEnt[dwgRepId] = modelEntityId;
            System.GC.KeepAlive(this);
        }
//! <summary>
//! This method removes an entry from the maps.
//!</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Remove(ref MdObjectId modelEntityId)
        {
            bool ret_val = false;
            ObjectId dwgRepId = new ObjectId();
            // The stored drawing id is needed to drop the reverse entry, so it is fetched before
            // the forward entry is removed; an unknown model object returns false and changes
            // nothing.
            if (m_mdlEntToDwgRep.TryGetValue(modelEntityId, out dwgRepId))
            {
                m_mdlEntToDwgRep.Remove(modelEntityId);
                m_dwgRepToMdlEnt.Remove(dwgRepId);
                ret_val = true;
            }
            System.GC.KeepAlive(this);
            return ret_val;
        }
//! <summary>
//! This method is provided to remove the old maps when we generated a new 2d DWG rep.
//!</summary> 
        public void Clear()
        {
            this.m_mdlEntToDwgRep.Clear();
            this.m_dwgRepToMdlEnt.Clear();
            System.GC.KeepAlive(this);
        }
//! <summary>
//! This method provides DWG serialization for this DwgMap object.
//!</summary>
        public void DwgOutFields(DbxDb.DwgFiler filer)
        {
            // Layout per map: an Int32 count, then for each pair the model object's own fields
            // followed by the drawing id. DwgInFields reads in exactly this order, so both methods
            // must change together.
            Dictionary<MdObjectId, ObjectId> mdlToDwg = m_mdlEntToDwgRep;
            int count = mdlToDwg.Count;
            filer.WriteInt32(mdlToDwg.Count);
            if (0 < count)
            {
                ObjectId dwgRepId;
                MdObjectId mdlEntId;
                foreach (KeyValuePair<MdObjectId, ObjectId> entry in mdlToDwg)
                {
                    mdlEntId = entry.Key;
                    mdlEntId.DwgOutFields(filer);
                    dwgRepId = entry.Value;
                    // Written as a soft pointer, which refers to the entity without owning it, so
                    // the map keeps no drawing entity alive by itself.
                    filer.WriteSoftPointerId(dwgRepId);
                }
            }
            System.GC.KeepAlive(this);
        }
//! <summary>
//! This method provides DWG serialization for this DwgMap object.
//!</summary>
        public void DwgInFields(DbxDb.DwgFiler filer)
        {
            this.m_mdlEntToDwgRep.Clear();
            this.m_dwgRepToMdlEnt.Clear();
            MdObjectId mdlEntId;
            ObjectId dwgRepId;
            // The count is read as unsigned; zero skips the loop, so an empty map round-trips to
            // empty dictionaries.
            uint next = (uint)filer.ReadInt32();
            if (0 < next)
            {
                uint count = next;
                do {
                    mdlEntId = new MdObjectId();
                    dwgRepId = new ObjectId();
                    mdlEntId.DwgInFields(filer);
                    // The id has to be read after the model object's fields, mirroring
                    // DwgOutFields; swapping the two reads would shift every later field.
                    dwgRepId = filer.ReadSoftPointerId();
                    this.m_mdlEntToDwgRep[mdlEntId] = dwgRepId;
                    this.m_dwgRepToMdlEnt[dwgRepId] = mdlEntId;
                    --count;
                }
                while (0 < count);
            }
            System.GC.KeepAlive(this);
        }
//! <summary>
//! This method provides DXF serialization for this DwgMap object.
//!</summary>
        public void DxfOutFields(DbxDb.DxfFiler filer)
        {
            Dictionary<MdObjectId, ObjectId> mdlToDwg = m_mdlEntToDwgRep;
            int count = mdlToDwg.Count;
            filer.WriteInt32(DbxDb.DxfCode.Int32, mdlToDwg.Count);
            if (0 < count)
            {
                ObjectId dwgRepId;
                MdObjectId mdlEntId;
                foreach (KeyValuePair<MdObjectId, ObjectId> entry in mdlToDwg)
                {
                    mdlEntId = entry.Key;
                    mdlEntId.DxfOutFields(filer);
                    dwgRepId = entry.Value;
                    filer.WriteObjectId(DbxDb.DxfCode.SoftPointerId, dwgRepId);
                }
            }
            System.GC.KeepAlive(this);
        }
//! <summary>
//! This method provides DXF serialization for this DwgMap object.
//!</summary>
        public void DxfInFields(DbxDb.DxfFiler filer)
        {
            this.m_mdlEntToDwgRep.Clear();
            this.m_dwgRepToMdlEnt.Clear();
            // The first group must be exactly one value with code 90 (a 32-bit integer) holding
            // the pair count; otherwise nothing is read and the maps stay empty.
            DbxDb.ResultBuffer buf = filer.ReadResultBuffer();
            TypedValue[] vals = buf.AsArray();

            if (1 == vals.Length
                && 90 == vals[0].TypeCode)
            {
                uint next = Convert.ToUInt32(vals[0].Value);
                if (0 < next)
                {
                    uint count = next;
                    do {
                        MdObjectId mdlEntId = new MdObjectId();
                        ObjectId dwgRepId = new ObjectId();
                        // The model object reads its own groups from the filer, and the next
                        // buffer should then hold the pair's drawing id.
                        mdlEntId.DxfInFields(filer);
                        buf = filer.ReadResultBuffer();
                        vals = buf.AsArray();
                        // Only a single group with code 330 (soft pointer) is accepted as the id;
                        // a pair whose id group does not match is skipped, and the count still
                        // goes down.
                        if (1 == vals.Length
                            && 330 == vals[0].TypeCode)
                        {
                            dwgRepId = ((ObjectId)vals[0].Value);
                            this.m_mdlEntToDwgRep[mdlEntId] = dwgRepId;
                            this.m_dwgRepToMdlEnt[dwgRepId] = mdlEntId;
                        }
                        --count;
                    }
                    while (0 < count);
                }
            }
            System.GC.KeepAlive(this);
        }
//! <summary>
//! This method provides a temporary API for XData serialization for this DwgMap object.
//!</summary>
        public DbxDb.ResultBuffer ToResultBuffer()
        {
            uint idx;
            DbxDb.ResultBuffer retbuf = null;
            // Each pair becomes six values: five from the model object and one for the drawing
            // id, so three pairs give 18 values. An empty map returns null rather than an empty
            // buffer.
            int totalCount = m_mdlEntToDwgRep.Count * 6;
            if (0 < totalCount)
            {
                TypedValue[] temp;
                TypedValue[] vals = new TypedValue[totalCount];

                idx = 0u;
                Dictionary<MdObjectId, ObjectId>.Enumerator itor = m_mdlEntToDwgRep.GetEnumerator();
                if (itor.MoveNext())
                {
                    ObjectId dwgRepId;
                    MdObjectId mdlEntId;
                    KeyValuePair<MdObjectId, ObjectId> entry;
                    do
                    {
                        entry = itor.Current;
                        mdlEntId = entry.Key;
                        // The five values of the model object's typed values are copied, the
                        // GUID last.
                        temp = mdlEntId.GetTypedValues();
                        vals[idx++] = temp[0];
                        vals[idx++] = temp[1];
                        vals[idx++] = temp[2];
                        vals[idx++] = temp[3];
                        vals[idx++] = temp[4];
                        dwgRepId = entry.Value;
                        // Code 330 marks the drawing id as a soft-pointer id, the same group code
                        // DxfInFields looks for.
                        vals[idx++] = new TypedValue((short)330, dwgRepId);
                    }
                    while (itor.MoveNext());
                }
                // All pairs are added in one flat run with no count or separator, so
                // FromResultBuffer has to work out the pair count from the total length.
                retbuf = new DbxDb.ResultBuffer(vals);
                System.GC.KeepAlive(this);
            }

            return retbuf;
        }
//! <summary>
//! This method provides a temporary API for XData serialization for this DwgMap object.
//! Note that it is for internal use only.
//!</summary>  
        [return: MarshalAs(UnmanagedType.U1)]
        public bool FromResultBuffer(DbxDb.ResultBuffer resultBuffer)
        {
            uint idx;
            bool status = false;
            TypedValue[] vals = resultBuffer.AsArray();
            uint totalCount = (uint)(vals.Length);

            // Two layouts are accepted: six values per pair (five for the model object and one id)
            // or five per pair (four and one id). The six-value test comes first, so 15 values are
            // read as three five-value pairs, while 30 values are read as five six-value pairs.
            // Any other length returns false and leaves the maps untouched. An empty buffer passes
            // the first test, clears the maps and returns true.
            if (0 == (totalCount % 6))
            {
                TypedValue[] temp;
                status = true;
                this.m_mdlEntToDwgRep.Clear();
                this.m_dwgRepToMdlEnt.Clear();
                idx = 0;
                if (0 < totalCount)
                {
                    do {
                        MdObjectId mdlEntId;
                        ObjectId dwgRepId;
                        // Five values go to the model object, matching the six-value layout.
                        temp = new TypedValue[5];
                        temp[0] = vals[idx++];
                        temp[1] = vals[idx++];
                        temp[2] = vals[idx++];
                        temp[3] = vals[idx++];
                        temp[4] = vals[idx++];
                        mdlEntId = new MdObjectId();
                        status = mdlEntId.FromTypedValues(temp);
                        if (!status)
                        {
                            break;
                        }
                        // The sixth value of each group is cast straight to ObjectId, so it must
                        // hold an id.
                        dwgRepId = (ObjectId)vals[idx++].Value;
                        m_mdlEntToDwgRep[mdlEntId] = dwgRepId;
                        m_dwgRepToMdlEnt[dwgRepId] = mdlEntId;
                    }
                    while (idx < totalCount);
                }
            }
            else if (0 == (totalCount % 5))
            {
                // Five-value layout, without the GUID; ToResultBuffer writes the six-value one.
                TypedValue[] temp;
                status = true;
                this.m_mdlEntToDwgRep.Clear();
                this.m_dwgRepToMdlEnt.Clear();
                idx = 0;
                if (0 < totalCount)
                {
                    do {
                        MdObjectId mdlEntId;
                        ObjectId dwgRepId;
                        // If FromTypedValues rejects a group, the loop stops and false is
                        // returned, and the maps keep only the pairs read before it.
                        temp = new  TypedValue[4];
                        temp[0] = vals[idx++];
                        temp[1] = vals[idx++];
                        temp[2] = vals[idx++];
                        temp[3] = vals[idx++];
                        mdlEntId = new MdObjectId();
                        status = mdlEntId.FromTypedValues(temp);
                        if (!status)
                        {
                            break;
                        }
                        dwgRepId = (ObjectId)vals[idx++].Value;
                        m_mdlEntToDwgRep[mdlEntId] = dwgRepId;
                        m_dwgRepToMdlEnt[dwgRepId] = mdlEntId;
                    }
                    while (idx < totalCount);
                }
            }
            System.GC.KeepAlive(this);
            return status;
        }
//! <summary>
//! This property provides access to the list of the different DWG representation that constitute
//! the DwgView.  These objects are normally connected to the current mapping and not to any past
//! or future mapping.  They must be examined within the current context for "caching" purposes.
//!</summary>
        public List<ObjectId> DwgRepresentations 
        {
            get {
                // Returns a new list on every call, in dictionary enumeration order, so changes to
                // the list never reach the map and later map changes never reach the list.
                var retval = new List<ObjectId>();
                var c = m_dwgRepToMdlEnt;
                if (null != c)
                {
                    ObjectId objId;
                    KeyValuePair<ObjectId, MdObjectId> entry;
                    var itor = c.GetEnumerator();
                    if (itor.MoveNext())
                    {
                        do {
                            entry = itor.Current;
                            objId = entry.Key;
                            retval.Add(objId);
                        } while (itor.MoveNext());
                    }
                }
                System.GC.KeepAlive(this);
                return retval;
            }
        }
//! <summary>
//! This property provides access to the list of root level objects in the model that have
//! representations in the current DWG mapping.  Note that this is an in memory list.  After 
//! changes to the 3D model have occurred, the DwgSheet and its DwgView objects should be
//! discarded and the current model image rebuilt from the 3D model.
//!</summary>
        public List<MdObjectId> ModelEntities
        {
            get {
                // Built from the forward map's keys; a fresh copy on every call, like
                // DwgRepresentations.
                var retval = new List<MdObjectId>();
                var c = m_mdlEntToDwgRep;
                if (null != c)
                {
                    MdObjectId mdlEntId;
                    KeyValuePair<MdObjectId, ObjectId> entry;
                    var itor = c.GetEnumerator();
                    if (itor.MoveNext())
                    {
                        do {
                            entry = itor.Current;
                            mdlEntId = entry.Key;
                            retval.Add(mdlEntId);
                        }
                        while (itor.MoveNext());
                    }
                }
                System.GC.KeepAlive(this);
                return retval;
            }
        }
    }

}
