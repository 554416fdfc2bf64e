// Stand-in for the project manager's file helpers: the relative path from a folder to a path.
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public static class FileHelper
    {
        /// <summary>
        /// The path that leads from the folder to toPath ("..\Shared\a.lds"); toPath itself when the
        /// two share no root.
        /// </summary>
        public static string RelativePathTo(string fromDirectory, string toPath)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string[] from = Path.GetFullPath(fromDirectory).TrimEnd(separators).Split(separators);
            string[] to = Path.GetFullPath(toPath).Split(separators);
            int common = 0;
            while (common < from.Length && common < to.Length && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
                common++;
            if (common == 0)
                return toPath;
            var parts = new List<string>();
            for (int i = common; i < from.Length; i++)
                parts.Add("..");
            for (int i = common; i < to.Length; i++)
                parts.Add(to[i]);
            return parts.Count == 0 ? "." : string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }
    }
}
