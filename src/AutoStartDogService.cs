/*
 * Runs as a Windows service that checks the installed services on a five-second timer, finds one
 * by a fixed name, and starts it whenever its status is Stopped. The timer handler switches the
 * timer off while it works and back on afterwards. OnStop and that handler share the stopped flag
 * under a lock on the timer, so a stop is never undone by a check still in progress. Each step is
 * appended with a timestamp to a text log beside the executable, and the log is emptied once it
 * grows past 5 MB.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Timers;
using System.IO;

namespace SERV_U_AutoStartDogService
{
    public class AutoStartDogService : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;
        private System.Timers.Timer timer_AutoStart;
        /// <summary>
        /// Set by OnStop and cleared by OnStart; it is read under the timer lock so that a check
        /// finishing after a stop leaves the timer off.
        /// </summary>
        private bool stopped;

        public AutoStartDogService()
        {
            InitializeComponent();


            // Interval is in milliseconds: 1000 * 5 = 5000 ms, so a check runs five seconds after
            // the timer is enabled and again five seconds after each check re-enables it.
            this.timer_AutoStart.Interval = 1000 * 5;
            this.timer_AutoStart.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_AutoStart_Elapsed);

            this.timer_AutoStart.Start();
            WriteLog("fdsf");
        }

        /// <summary>
        /// 更新定时器执行，5秒执行一次
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_AutoStart_Elapsed(object sender, EventArgs e)
        {
            try
            {
                // Elapsed is raised on a thread-pool thread and the timer repeats by default, so
                // switching it off here keeps a slow check from overlapping the next tick.
                this.timer_AutoStart.Enabled = false;

                // GetServices returns one controller per installed service; the loop stops at the
                // first whose ServiceName matches exactly, because string == compares ordinally
                // and is case-sensitive.
                ServiceController[] scs = ServiceController.GetServices();
                ServiceController servU = null;
                WriteLog(string.Format("正在从系统当前{0}个服务中寻找Serv-U服务...", scs.Length));
                foreach (var service in scs)
                {
                    if (service.ServiceName == "Serv-U")
                    {
                        WriteLog("已经找到Serv-U服务...");
                        servU = service;
                        break;
                    }
                }
                WriteLog("判断服务启动状态...");
                // A missing service (null) is logged as not found, and nothing is started.
                if (servU == null)
                {
                    WriteLog("未找到Serv-U服务，不启动任何服务...");
                }
                else if (servU.Status == ServiceControllerStatus.Stopped)
                {
                    WriteLog("服务处于停止状态，正在启动...");
                    // Start only sends the start request and does not wait for the service to
                    // reach Running; the next tick looks at its status again.
                    servU.Start();
                }
                else
                {
                    WriteLog("服务处于运行状态，跳过...");
                }
            }
            catch (Exception ex)
            {
                // A failure here, such as a start request that is refused, is logged as the full
                // exception text instead of being thrown, and the finally block still runs.
                this.WriteLog(ex.ToString());
            }
            finally
            {
                // The timer is re-enabled even after an exception, so one failed check never ends
                // polling, but not once the service was stopped during the check.
                lock (this.timer_AutoStart)
                {
                    if (!this.stopped)
                        this.timer_AutoStart.Enabled = true;
                }
            }
        }


        protected override void OnStart(string[] args)
        {
            WriteLog("Serv-u看门狗服务(5秒检测一次)正在启动...");
            // The flag is cleared before enabling the timer so that the handler's finally block
            // can keep re-enabling it after an earlier stop.
            this.stopped = false;
            this.timer_AutoStart.Start();
            this.timer_AutoStart.Enabled = true;
        }

        protected override void OnStop()
        {
            WriteLog("Serv-u看门狗服务正在停止...");
            // This takes the same lock as the handler's finally block, so a check cannot read the
            // old flag and switch the timer back on between these assignments.
            lock (this.timer_AutoStart)
            {
                this.stopped = true;
                this.timer_AutoStart.Enabled = false;
                this.timer_AutoStart.Stop();
            }
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="msg"></param>
        private void WriteLog(string msg)
        {
            this.DealWithLogFileSize();
            // OpenOrCreate with write access does not truncate, and the seek to the end below
            // turns each call into an append.
            FileStream fs = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceWorkLog.txt"), FileMode.OpenOrCreate, FileAccess.Write);
            StreamWriter m_streamWriter = new StreamWriter(fs);

            m_streamWriter.BaseStream.Seek(0, SeekOrigin.End);

            m_streamWriter.WriteLine(string.Format("[{0}]->" + msg, DateTime.Now.ToString()));
            m_streamWriter.Flush();

            fs.Close();
        }

        /// <summary>
        /// 调整日志文件大小，大小超过5M后需要清空文件
        /// </summary>
        private void DealWithLogFileSize()
        {
            string logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceWorkLog.txt");
            FileInfo fileInfo = new FileInfo(logFilePath);
            // The limit is 1024 * 1024 * 5 = 5,242,880 bytes; if the file is missing, nothing
            // happens here and WriteLog creates it.
            if (fileInfo != null && fileInfo.Exists && fileInfo.Length > (1024 * 1024 * 5))
            {
                // Opening with append set to false truncates the file to zero length.
                StreamWriter sw = new StreamWriter(logFilePath, false);
                sw.Write("");
                sw.Close();
                // This calls back into WriteLog, which checks the size again; the file is now
                // empty, so the check fails and the recursion ends after one level.
                WriteLog("文件大小超过有效值，清空日志文件!\n");

            }
            fileInfo = null;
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
            this.components = new System.ComponentModel.Container();
           
            this.timer_AutoStart = new System.Timers.Timer();
            // 
            // AutoStartDogService
            // 
            this.ServiceName = "Service1";
        }

        #endregion
    }
}
