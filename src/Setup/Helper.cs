/*
 * Supplies the wizard's title text: the product version of __Uninstall.exe in the current working
 * directory, prefixed with "Uninstall". The version is read once and cached in a static field for
 * later calls.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Setup
{
    class Helper
    {
        private static FileVersionInfo _fileVersionInfo = null;

        public static String GetApplicationInfo()
        {
            if (_fileVersionInfo == null)
            {
                String _applicationPath = Path.Combine(Directory.GetCurrentDirectory(), "__Uninstall.exe");
                _fileVersionInfo = FileVersionInfo.GetVersionInfo(_applicationPath);
            }

            return "Uninstall " + _fileVersionInfo.ProductVersion;
        }
        public static String GetApplicationName(Boolean splitCamelCase = false)
        {
            return "Uninstall";
        }
    }
}
