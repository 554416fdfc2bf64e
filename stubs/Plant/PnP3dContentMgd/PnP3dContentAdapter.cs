// Stand-in for the plant content library's adapter of one content domain: the script metadata and
// images of its content pack, by name.
using System;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class PnP3dContentAdapter
    {
        public enum imageType
        {
            NORMAL,
        }

        public PnP3dContentAdapter(string contentDomain)
        {
            ContentDomain = contentDomain;
        }

        public string ContentDomain { get; }

        public Dictionary<string, PnP3dACPScript> Scripts { get; } = new Dictionary<string, PnP3dACPScript>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, Bitmap> Images { get; } = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The script that builds the part: the one its geometry names.</summary>
        public PnP3dACPScript getMetaData(Part part)
        {
            return part.Geometry == null ? null : Find(Scripts, part.Geometry.Name);
        }

        public Bitmap getImage(string name, imageType type)
        {
            return Find(Images, name);
        }

        protected static T Find<T>(Dictionary<string, T> table, string name) where T : class
        {
            T value;
            return name != null && table.TryGetValue(name, out value) ? value : null;
        }
    }
}
