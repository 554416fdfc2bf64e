/*
 * The entities of a drawing set, each with its model object id and the geometry made for it. The
 * geometry to clip is a copy of an entity's list, so clipping can remove pieces from the entity
 * and add new ones while it walks the copy; an entity's own list is what is drawn. Changing the
 * geometry leaves the set of entities as it is, so an enumeration goes on over it.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.Drawings2d
{
    public class DwgSetContents
    {
        internal class EntityData
        {
            public MdObjectId m_mdObjectId;
            public List<GeomCompDesc> m_geometry;
        }

        private Dictionary<Dwg2dEntity, EntityData> m_entityToEntityData = new Dictionary<Dwg2dEntity, EntityData>();

        public void Add(Dwg2dEntity entity, MdObjectId mdObjectId, List<GeomCompDesc> geometry)
        {
            EntityData data = new EntityData();
            data.m_mdObjectId = mdObjectId;
            data.m_geometry = geometry;
            m_entityToEntityData.Add(entity, data);
        }

        public IEnumerator<Dwg2dEntity> GetEnumerator()
        {
            return new DwgSetContentsEnumerator(m_entityToEntityData.GetEnumerator());
        }

        public MdObjectId GetMdObjectId(Dwg2dEntity entity)
        {
            return m_entityToEntityData[entity].m_mdObjectId;
        }

        public List<GeomCompDesc> GetEntityGeometryToDraw(Dwg2dEntity entity)
        {
            return m_entityToEntityData[entity].m_geometry;
        }

        public List<GeomCompDesc> GetEntityGeometryToClip(Dwg2dEntity entity)
        {
            List<GeomCompDesc> geometry = GetEntityGeometryToDraw(entity);
            return null == geometry ? null : new List<GeomCompDesc>(geometry);
        }

        /// <summary>
        /// Drops the piece from the entity's geometry and disposes it.
        /// </summary>
        public void RemoveEntityGeometry(Dwg2dEntity entity, Entity geometry)
        {
            GetEntityGeometryToDraw(entity).RemoveAll(desc => desc.m_geomElement == geometry);
            geometry.Dispose();
        }

        public void SetEntityGeometry(Dwg2dEntity entity, List<GeomCompDesc> geometry)
        {
            GetEntityGeometryToDraw(entity).AddRange(geometry);
        }
    }
}
