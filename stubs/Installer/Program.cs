// Stand-in for the product's installer, which lays down the uninstaller: installs a small demo
// product into a folder (files in it and in a subfolder, the built uninstaller and the files its
// build puts beside it), a Start menu folder with a link file, the product's Uninstall registry
// entry, and __Configuration.dat written by the uninstaller's own Configuration.Save.
using System;
using System.IO;
using Microsoft.Win32;
using Setup;

namespace Installer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Installer.exe <target folder> <Start menu folder>");
                return 1;
            }
            string target = Path.GetFullPath(args[0]);
            string menu = Path.GetFullPath(args[1]);
            Configuration configuration = new Configuration
            {
                ApplicationName = "Demo App",
                ApplicationVersion = "1.0",
                ProductGUID = "{" + Guid.NewGuid().ToString().ToUpper() + "}",
                DestinationLocation = target,
                StartMenuFolder = menu,
                StartMenuLinkFile = Path.Combine(menu, "Demo App.lnk"),
            };

            // Parents before subfolders: the uninstaller removes them from the last.
            configuration.DirectoryList.Add(target);
            configuration.DirectoryList.Add(Path.Combine(target, "Data"));
            Directory.CreateDirectory(Path.Combine(target, "Data"));
            Directory.CreateDirectory(menu);
            WriteFile(configuration, Path.Combine(target, "Readme.txt"), "Demo App 1.0");
            WriteFile(configuration, Path.Combine(target, "Data", "Demo.dat"), "demo data");

            // The uninstaller's build output is copied beside this program by its project reference.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(Configuration).Assembly.Location)))
            {
                string name = Path.GetFileName(file);
                if (name.StartsWith("Installer."))
                    continue;
                File.Copy(file, Path.Combine(target, name), true);
                // __Uninstall.exe is left out: it removes itself after the uninstall.
                if (name != "__Uninstall.exe")
                    configuration.FileList.Add(Path.Combine(target, name));
            }
            File.WriteAllText(configuration.StartMenuLinkFile, Path.Combine(target, "__Uninstall.exe"));

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + configuration.ProductGUID))
            {
                key.SetValue("DisplayName", configuration.ApplicationName);
                key.SetValue("DisplayVersion", configuration.ApplicationVersion);
                key.SetValue("Publisher", configuration.Manufacturer);
                key.SetValue("InstallLocation", target);
                key.SetValue("UninstallString", Path.Combine(target, "__Uninstall.exe"));
            }

            configuration.Save(Path.Combine(target, "__Configuration.dat"));
            Console.WriteLine("Installed " + configuration.ApplicationName + " " + configuration.ApplicationVersion + " " + configuration.ProductGUID + " into " + target);
            return 0;
        }

        private static void WriteFile(Configuration configuration, string path, string text)
        {
            File.WriteAllText(path, text);
            configuration.FileList.Add(path);
        }
    }
}
