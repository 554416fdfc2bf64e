/*
 * Defines a string-keyed dictionary of CategoryInfo values for the equipment UI; the private
 * constructor stops outside code from creating one, and the static s_Primitives slot starts as
 * null.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ZenlaTro.PnP3dEquipment
{
    /// <summary>
    /// Contains lists of configuration parameters used within the Equipment UI
    /// </summary>
    [System.Reflection.DefaultMemberAttribute("Item")]
    public partial class EquipmentPrimitives : Dictionary<string, CategoryInfo>
    {
        private EquipmentPrimitives()
        {
        }

        private static EquipmentPrimitives s_Primitives = null;
    }
}
