// Stand-in for the plant content library's manager: one registry of content adapters, one a
// domain (a new one replaces the old), shared by every manager instance.
using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class PnP3dContentManager
    {
        private static readonly List<PnP3dContentAdapter> s_adapters = new List<PnP3dContentAdapter>();
        private static readonly PnP3dContentManager s_manager = new PnP3dContentManager();

        public static PnP3dContentManager getContentManager()
        {
            return s_manager;
        }

        public void Add(PnP3dContentAdapter adapter)
        {
            s_adapters.RemoveAll(a => string.Equals(a.ContentDomain, adapter.ContentDomain, StringComparison.OrdinalIgnoreCase));
            s_adapters.Add(adapter);
        }

        public PnP3dContentAdapter findAdapterByContentDomain(string domain)
        {
            return s_adapters.Find(a => string.Equals(a.ContentDomain, domain, StringComparison.OrdinalIgnoreCase));
        }
    }
}
