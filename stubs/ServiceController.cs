// Stand-in for the Windows service manager, as System.ServiceProcess.ServiceController, built in
// only off Windows (Mono's class throws NotImplementedException). A service NAME is registered by
// the file NAME.cmd, holding the shell command that runs it, in the folder that SERVICES_DIR names
// ("services" under the temp folder when unset); NAME.pid holds its process id while it runs.
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        public ServiceController(string name)
        {
            this.ServiceName = name;
        }

        public string ServiceName { get; private set; }

        internal static string ServicesDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SERVICES_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "services") : dir;
            }
        }

        internal static string CommandPath(string name)
        {
            return Path.Combine(ServicesDirectory, name + ".cmd");
        }

        private string PidPath
        {
            get { return Path.Combine(ServicesDirectory, this.ServiceName + ".pid"); }
        }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(ServicesDirectory))
                return new ServiceController[0];
            return Directory.GetFiles(ServicesDirectory, "*.cmd")
                .Select(file => new ServiceController(Path.GetFileNameWithoutExtension(file))).ToArray();
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(CommandPath(this.ServiceName)))
                    throw new InvalidOperationException("Service " + this.ServiceName + " was not found.");
                return File.Exists(this.PidPath) && IsAlive(File.ReadAllText(this.PidPath).Trim())
                    ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        // A process that has ended but is not yet reaped is a zombie ('Z') and counts as stopped.
        private static bool IsAlive(string pid)
        {
            try
            {
                string stat = File.ReadAllText("/proc/" + pid + "/stat");
                return stat[stat.LastIndexOf(')') + 2] != 'Z';
            }
            catch (IOException)
            {
                return false;
            }
        }

        public void Start()
        {
            if (this.Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("Service " + this.ServiceName + " is already running.");
            var startInfo = new ProcessStartInfo("sh") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process sh = Process.Start(startInfo))
            {
                // Detached, with no console; exec makes the background process the service's own.
                sh.StandardInput.Write("{ exec " + File.ReadAllText(CommandPath(this.ServiceName)).Trim()
                    + "\n} </dev/null >/dev/null 2>&1 &\necho $!\n");
                sh.StandardInput.Close();
                File.WriteAllText(this.PidPath, sh.StandardOutput.ReadLine());
                sh.WaitForExit();
            }
        }

        public void Stop()
        {
            if (this.Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Service " + this.ServiceName + " is not running.");
            using (Process kill = Process.Start("kill", "-TERM " + File.ReadAllText(this.PidPath).Trim()))
                kill.WaitForExit();
            File.Delete(this.PidPath);
        }
    }
}
