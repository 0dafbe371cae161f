// Stand-in for installutil, which installs nothing under Mono. It loads the assembly named on the
// command line, creates each public Installer type marked [RunInstaller(true)], and runs Install
// (Uninstall with -u) on each installer in its Installers, since Mono's Installer base runs none.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    static class Program
    {
        static int Main(string[] args)
        {
            bool uninstall = args.Length == 2 && args[0] == "-u";
            string path = args.LastOrDefault();
            if (path == null || !File.Exists(path))
            {
                Console.Error.WriteLine("usage: installutil [-u] path/to/Name.exe (file not found: {0})", path);
                return 1;
            }
            var installers = Assembly.LoadFrom(path).GetExportedTypes()
                .Where(type => typeof(Installer).IsAssignableFrom(type) && !type.IsAbstract
                    && type.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                .Select(type => (Installer)Activator.CreateInstance(type)).ToList();
            if (installers.Count == 0)
            {
                Console.Error.WriteLine("No public installer marked [RunInstaller(true)] in {0}", path);
                return 1;
            }
            foreach (Installer installer in installers)
            {
                foreach (Installer child in installer.Installers)
                {
                    if (uninstall)
                        child.Uninstall(null);
                    else
                        child.Install(new Hashtable());
                }
            }
            Console.WriteLine(uninstall ? "Uninstalled {0}" : "Installed {0}", path);
            return 0;
        }
    }
}
