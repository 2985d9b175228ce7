using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;
using Server.Shell;

namespace Server;

public static class Program
{
    public static int Main(string[] args)
    {
        var stopwatch = Stopwatch.StartNew();
        var startupArguments = ServerStartupArguments.Parse(args);
        if (startupArguments.Json)
        {
            ConsoleWriter.Output = new JsonSerializedConsoleWriterOutput();
        }

        CryptoSetup.LoadKey();
        CryptoSetup.LoadIv();

        var appSettings = new GlobalAppSettings(startupArguments.SettingsPath);
        var fileLoggerWriter = new FileLoggerWriter(appSettings.GetSnapshot().LogsDir());
        ApplicationLog.Initialize(fileLoggerWriter);
        var controller = new WebHostController(appSettings, fileLoggerWriter, () => stopwatch.Elapsed, new ServerRuntimeContext());

        if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
        {
            ServiceBase.Run(new WebHostService(controller));
            return 0;
        }

        using var stopRequested = new ManualResetEventSlim();
        using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, a => { a.Cancel = true; stopRequested.Set(); });
        using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, a => { a.Cancel = true; stopRequested.Set(); });

        var url = controller.Initialize<Startup>(startupArguments, [], start: true);
        if (url == null)
        {
            ConsoleWriter.Error("ManicTime Server could not start, see the log.");
            controller.Stop("Start failed");
            controller.Shutdown();
            return 1;
        }

        ConsoleWriter.Info("Listening on " + url + ", press Ctrl+C to stop.");
        stopRequested.Wait();

        controller.Stop("Stop requested");
        controller.Shutdown();
        return 0;
    }
}
