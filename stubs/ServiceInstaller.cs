// Stand-in for the Windows service installers, as System.ServiceProcess.ServiceInstaller and
// ServiceProcessInstaller, built in only off Windows (Mono's throw NotImplementedException).
// ServiceInstaller registers the service with the stand-in service manager of ServiceController.cs,
// as a command that runs this exe under mono-service in the foreground.
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace System.ServiceProcess
{
    public class ServiceInstaller : Installer
    {
        public string ServiceName { get; set; }

        public string Description { get; set; }

        public ServiceStartMode StartType { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            this.OnBeforeInstall(stateSaver);
            string exe = Assembly.GetExecutingAssembly().Location;
            Directory.CreateDirectory(ServiceController.ServicesDirectory);
            File.WriteAllText(ServiceController.CommandPath(this.ServiceName),
                string.Format("mono-service --no-daemon -d:{0} {1}\n", Path.GetDirectoryName(exe), Path.GetFileName(exe)));
            this.OnAfterInstall(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            this.OnBeforeUninstall(savedState);
            File.Delete(ServiceController.CommandPath(this.ServiceName));
            this.OnAfterUninstall(savedState);
        }
    }

    /// <summary>
    /// These machines have no service accounts: it installs nothing.
    /// </summary>
    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }
    }
}
