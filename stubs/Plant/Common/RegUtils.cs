// Stand-in for the plant application's registry helpers: the UI language, the product's registry
// root and the host's install folder. $PLANT_HOST_FOLDER names the install folder; without
// it, the folder of the running host is taken.
using System;
using System.Globalization;
using System.IO;

namespace Autodesk.ZenlaTro.Common
{
    public static class RegUtils
    {
        public static string ProductUILanguage => CultureInfo.CurrentUICulture.Name;

        public static string GetMachineProductRegRoot()
        {
            return @"Software\ZenlaTro\Plant";
        }

        public static string GetAcadVerticalPath(string fileName)
        {
            string folder = Environment.GetEnvironmentVariable("PLANT_HOST_FOLDER");
            return Path.Combine(string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder, fileName);
        }
    }
}
