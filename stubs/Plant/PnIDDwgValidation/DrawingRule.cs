// Stand-in for the plant validation framework's base of a drawing rule: its Guid, and the
// rules' enabled flags, kept per project (by the Piping part's project file).
using System.Collections.Generic;
using Autodesk.ZenlaTro.PlantInstance;

namespace Autodesk.ZenlaTro.PnIDDwgValidation
{
    public abstract class DrawingRule
    {
        private static readonly Dictionary<string, bool> s_enabled = new Dictionary<string, bool>();

        protected DrawingRule(string desc, string guid, string name)
        {
            Guid = guid;
        }

        public string Guid { get; }

        public abstract bool GetEnabledFromCurrentProject();

        public abstract void SetEnabledToCurrentProject(bool value);

        private static string Key(string guid)
        {
            return PlantApplication.ProjectPart("Piping").OwnerPlantProject.FileName + "|" + guid;
        }

        /// <summary>The flag stored for the rule in the current project; a rule is enabled until set.</summary>
        protected bool GetEnabledFromPipingPart(string guid)
        {
            bool enabled;
            return !s_enabled.TryGetValue(Key(guid), out enabled) || enabled;
        }

        protected void SetEnabledToPipingPart(string guid, bool value)
        {
            s_enabled[Key(guid)] = value;
        }
    }
}
