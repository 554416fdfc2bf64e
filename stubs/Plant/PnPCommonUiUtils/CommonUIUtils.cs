// Stand-in for the plant UI utilities' access to the host's per-user environment values. They
// persist in a plain key=value file: $PLANT_ENV_FILE, or ~/.plant-host/env when that is not set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Autodesk.ZenlaTro.PnPCommonUiUtils
{
    public static class CommonUIUtils
    {
        public static string EnvironmentFile
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLANT_ENV_FILE");
                if (!string.IsNullOrEmpty(path))
                    return path;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".plant-host", "env");
            }
        }

        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(EnvironmentFile))
            {
                foreach (string line in File.ReadAllLines(EnvironmentFile))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
            return values;
        }

        /// <summary>Fills the builder with the stored value; it stays empty when none is stored.</summary>
        public static int acedGetEnv(string name, StringBuilder value)
        {
            value.Clear();
            if (!Read().TryGetValue(name, out string stored))
                return -5001;
            value.Append(stored);
            return 5100;
        }

        public static int acedSetEnv(string name, string value)
        {
            Dictionary<string, string> values = Read();
            values[name] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(EnvironmentFile)));
            var lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
                lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(EnvironmentFile, lines);
            return 5100;
        }
    }
}
