using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SERV_U_AutoStartDogService;
using Xunit;

// The tests share the service's log file beside the exe, so none of them runs at once with another.
public class AutoStartDogServiceTests
{
    private readonly string dir = AppDomain.CurrentDomain.BaseDirectory;
    private readonly string services = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public AutoStartDogServiceTests()
    {
        Directory.CreateDirectory(services);
        // The variable is process-wide, so it reaches ServiceController in this process and the
        // child processes started by Run, which inherit the environment.
        Environment.SetEnvironmentVariable("SERVICES_DIR", services);
        File.Delete(LogPath);
    }

    private string LogPath
    {
        get { return Path.Combine(dir, "ServiceWorkLog.txt"); }
    }

    private string Log
    {
        get { return File.Exists(LogPath) ? File.ReadAllText(LogPath) : ""; }
    }

    private static void WaitFor(Func<bool> condition)
    {
        // Polls up to 100 times at 100 ms, about ten seconds, then asserts once more so that a
        // condition which never held fails the test.
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    private int Run(string file, string arguments)
    {
        using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = dir }))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    private static bool Ended(string pid)
    {
        string stat = "/proc/" + pid.Trim() + "/stat";
        // A missing /proc entry or the zombie state after the command name's closing parenthesis
        // both count as ended, since an exited but unreaped process keeps its entry.
        return !File.Exists(stat) || File.ReadAllText(stat).Contains(") Z ");
    }

    [Fact]
    public void StartsUnderMonoServiceAndStopsOnSigterm()
    {
        string lockFile = Path.Combine(services, "watchdog.lock");
        // mono-service writes the service's pid into the lock file given by -l, and the test later
        // sends SIGTERM to that pid.
        Assert.Equal(0, Run("mono-service", "-l:" + lockFile + " -d:" + dir + " AutoStartDogService.exe"));
        WaitFor(() => File.Exists(lockFile) && Log.Contains("Serv-u看门狗服务(5秒检测一次)正在启动..."));
        string pid = File.ReadAllText(lockFile);
        Run("kill", "-TERM " + pid);
        WaitFor(() => Log.Contains("Serv-u看门狗服务正在停止...") && Ended(pid));
    }

    [Fact]
    public void StartsTheStoppedWatchedService()
    {
        string mark = Path.Combine(services, "mark");
        // The command only creates the mark file, so the mark appearing proves that the registered
        // service was started.
        File.WriteAllText(Path.Combine(services, "Serv-U.cmd"), "touch " + mark);
        var service = new AutoStartDogService();
        try
        {
            WaitFor(() => File.Exists(mark));
            Assert.Contains("已经找到Serv-U服务...", Log);
            Assert.Contains("服务处于停止状态，正在启动...", Log);
        }
        finally
        {
            service.Stop();
        }
    }

    [Fact]
    public void LogsAMissingServiceAsNotFound()
    {
        // No Serv-U.cmd exists in the fresh folder, so Status throws and the service is expected
        // to log it as not found.
        var service = new AutoStartDogService();
        try
        {
            WaitFor(() => Log.Contains("未找到Serv-U服务，不启动任何服务..."));
            Assert.DoesNotContain("服务处于运行状态，跳过...", Log);
        }
        finally
        {
            service.Stop();
        }
    }

    [Fact]
    public void StopsPollingWhenStoppedDuringACheck()
    {
        // The status read blocks on a named pipe until the test writes a pid to it.
        string pidFile = Path.Combine(services, "Serv-U.pid");
        File.WriteAllText(Path.Combine(services, "Serv-U.cmd"), "sleep 600");
        // Serv-U.pid becomes a named pipe, so File.Exists is true but ReadAllText in Status blocks
        // until the write below, which keeps a check open while Stop runs.
        Assert.Equal(0, Run("mkfifo", pidFile));
        var service = new AutoStartDogService();
        WaitFor(() => Log.Contains("判断服务启动状态..."));
        service.Stop();
        // This test's own live pid makes the pending status read return Running.
        File.WriteAllText(pidFile, Process.GetCurrentProcess().Id.ToString());
        WaitFor(() => Log.Contains("服务处于运行状态，跳过..."));
        // Waits six seconds; the matched line must still appear once, so no further check ran
        // after Stop.
        Thread.Sleep(6000);
        Assert.Single(Log.Split('\n'), line => line.Contains("正在从系统当前"));
    }

    [Fact]
    public void EmptiesTheLogPastFiveMegabytes()
    {
        // One byte over 5 MB (5,242,881 bytes), so constructing the service alone should empty the
        // log and note it, leaving under 1 KB.
        File.WriteAllText(LogPath, new string('x', 1024 * 1024 * 5 + 1));
        var service = new AutoStartDogService();
        service.Stop();
        Assert.True(new FileInfo(LogPath).Length < 1024);
        Assert.Contains("文件大小超过有效值，清空日志文件!", Log);
    }

    [Fact]
    public void InstallutilRegistersAndStartsTheServiceAndUninstallStopsAndRemovesIt()
    {
        string command = Path.Combine(services, "SERV_U_AutoStartDogService.cmd");
        string pidFile = Path.Combine(services, "SERV_U_AutoStartDogService.pid");
        // Runs from the exe folder as WorkingDirectory; the pid file read right after shows that
        // install also started the service.
        Assert.Equal(0, Run("mono", "installutil.exe AutoStartDogService.exe"));
        Assert.True(File.Exists(command));
        string pid = File.ReadAllText(pidFile);
        WaitFor(() => Log.Contains("Serv-u看门狗服务(5秒检测一次)正在启动..."));
        Assert.False(Ended(pid));

        // Uninstall must both end the process and delete the .cmd registration.
        Assert.Equal(0, Run("mono", "installutil.exe -u AutoStartDogService.exe"));
        WaitFor(() => Ended(pid) && Log.Contains("Serv-u看门狗服务正在停止..."));
        Assert.False(File.Exists(command));
    }
}
