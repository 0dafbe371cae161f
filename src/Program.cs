/*
 * Process entry point that hands one watchdog service instance to ServiceBase.Run, which blocks
 * while the service control manager calls OnStart and OnStop.
 */
using System.ServiceProcess;
using System.Timers;

namespace SERV_U_AutoStartDogService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new AutoStartDogService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
