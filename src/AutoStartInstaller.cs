/*
 * Registers the watchdog as an automatically starting Windows service that runs under LocalSystem
 * when the assembly is processed by installutil, and manages its running state around install and
 * uninstall. The constructor builds a service installer and a process installer and adds both to
 * Installers. After install, a handler starts the service by the same name. Before uninstall,
 * another handler stops the service if it is not already stopped.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SERV_U_AutoStartDogService
{
    /// <summary>
    /// RunInstaller(true) marks this class so that installutil creates and runs it when installing
    /// or uninstalling the assembly.
    /// </summary>
    [RunInstaller(true)]
    public class AutoStartInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;

        public AutoStartInstaller()
        {
            InitializeComponent();
            serviceInstaller = new ServiceInstaller();
            processInstaller = new ServiceProcessInstaller();
            /*
             * 设置服务的账号
             * LocalService表示以本地服务账户运行
             * LocalSystem表示以本地系统账户运行，权限很大，可以像桌面一样执行任何操作
             * NetworkService表示以网络服务账户运行
             * User表示以一个特定的用户账户运行，这个用户账户由运行安装程序的用户指定
             * 
             * 为了测试方便，选用了本地系统账户
             */
            processInstaller.Account = ServiceAccount.LocalSystem;
            /*
             * 设置服务的启动方式
             * Manual表示手动启动
             * Automatic表示自动启动
             * Disabled表示禁用
             */
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            /*
             * 设置服务名称
             * 可以使用installutil -u filename.exe卸载服务
             * filename.exe是服务的可执行文件名
             */
            serviceInstaller.ServiceName = "SERV_U_AutoStartDogService";
            serviceInstaller.Description = "AutoStart SERV_U Service Like a Dog!";
            // AfterInstall fires once the service has been registered, so the handler can open it
            // by name and start it.
            serviceInstaller.AfterInstall += new InstallEventHandler(serviceInstaller_AfterInstall);


            /*
             * 卸载前检查卸载的Service是否处于运行状态，若是则停止
             */
            this.serviceInstaller.BeforeUninstall += new InstallEventHandler(serviceInstaller_BeforeUninstall);
            // Both installers must be in this collection: the service installer registers the
            // service, and the process installer supplies its account.
            this.Installers.Add(serviceInstaller);
            this.Installers.Add(processInstaller);

        }

        /// <summary>
        /// 卸载前检查卸载的Service是否处于运行状态，若是则停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void serviceInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {
            // The name is written out here instead of being read from serviceInstaller, so it must
            // stay equal to the ServiceName set in the constructor.
            ServiceController serviceController = new ServiceController("SERV_U_AutoStartDogService");
            try
            {
                // Any exception, such as the service not being found, is discarded so that
                // uninstalling goes on.
                if (serviceController.Status != ServiceControllerStatus.Stopped)
                    serviceController.Stop();
            }
            catch { }

        }


        /// <summary>
        /// 当安装完成后启动Service
        /// 使用installutil.exe服务名称.exe
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void serviceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // Start is not wrapped in a try here, so an exception from starting the service is not
            // caught in this handler.
            ServiceController serviceController = new ServiceController(serviceInstaller.ServiceName);
            serviceController.Start();
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
        }

        #endregion
    }
}
