// Stand-in for the plant validation framework's resource strings: the texts of the piping errors.
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PnIDDwgValidation
{
    public static class ResourceStringService
    {
        private static readonly Dictionary<int, string> s_strings = new Dictionary<int, string>
        {
            { 152, "Problem" },
            { 153, "The part has a port that is not connected." },
            { 154, "Connect the open port or add an end cap." },
            { 160, "Connected parts have different property values." },
            { 161, "Change the parts so that their connected properties match." },
            { 167, "The part is a placeholder." },
            { 168, "Substitute a part from the spec for the placeholder." },
        };

        public static string LoadString(int id)
        {
            string text;
            return s_strings.TryGetValue(id, out text) ? text : "";
        }
    }
}
