/*
 * Holds the inputs for making centre lines for one Dwg2dEntity: the rule set, the DwgHlcOutput
 * target, a hidden flag, the centre-line geometry descriptors and the entities for HLC.
 */
using System.Collections.Generic;
using Autodesk.ZenlaTro.PnPBase;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.PnPObjects;
using Autodesk.ZenlaTro.Drawings2d;
using System.Runtime.InteropServices;

internal class GenCenterLines
{
	IDwgRuleSet m_rules;
	Dwg2dEntity m_ent;
	DwgHlcOutput m_output;
	bool m_bHidden;
    List<GeomCompDesc> m_ctrLineGeomDesc;
    List<Entity> m_entitiesForHLC;

	/// <summary>
	/// Keeps the references as given; the lists are not copied.
	/// </summary>
	public GenCenterLines(IDwgRuleSet rules, Dwg2dEntity ent, DwgHlcOutput output, [MarshalAs(UnmanagedType.U1)] bool bHidden, List<GeomCompDesc> ctrLineGeomDesc, List<Entity> entitiesForHLC)
	{
        m_rules = rules;
        m_ent = ent;
        m_output = output;
		m_bHidden = bHidden;
        m_ctrLineGeomDesc = ctrLineGeomDesc;
        m_entitiesForHLC = entitiesForHLC;
	}
}
