/*
 * The shapes that fabricated equipment is built from, made once: the scripts of the P3D content,
 * each a category named after its script with the script's parameters, types and defaults.
 */
using Autodesk.ZenlaTro.ACPUtils;
using Autodesk.ZenlaTro.PnP3dContentMgd;

namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    public partial class EquipmentPrimitives
    {
        public static EquipmentPrimitives GetPrimitives()
        {
            if (s_Primitives == null)
            {
                s_Primitives = new EquipmentPrimitives();
                PnP3dContentManager mgr = PnP3dContentManager.getContentManager();
                PnP3dContentAdapter adapter = (mgr == null) ? null : mgr.findAdapterByContentDomain("P3D");
                if (adapter != null)
                {
                    foreach (PnP3dACPScript script in adapter.Scripts.Values)
                    {
                        CategoryInfo cat = new CategoryInfo(script.Name, null, null);
                        foreach (PnP3dACPParam prm in script.Params)
                        {
                            cat.Parameters.Add(new ParameterInfo(prm.ParamName, null, prm.ParamType, null, prm.DefaultValue, prm.LongTip, null));
                        }
                        s_Primitives.Add(script.Name, cat);
                    }
                }
            }

            return s_Primitives;
        }
    }
}
