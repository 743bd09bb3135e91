using System;
using System.Linq;
using System.Windows.Threading;
using Aurora.Api;
using AuroraIO;
using AuroraIO.View;

namespace IOHost
{
    /// <summary>
    /// Does the host's part for one IO device: registers it, activates it on the given tables,
    /// switches on the given DOs, shows the panel's view model until it has polled once, prints
    /// its rows, then hides it and deactivates the device.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3 || !Enum.TryParse(args[0], out eIOBoardType boardType))
            {
                Console.WriteLine("Usage: IOHost.exe <Ajin|PAIX> <DI.csv> <DO.csv> [--simul] [DO address ...]");
                return 2;
            }

            var env = new AuroraEnvironment();
            var device = new IODevice(env, "IO") { IsSimul = args.Contains("--simul") };
            env.DeviceManager.Register(device);

            var config = new IOUnitConfig { BoardType = boardType, DIDOIP = "127.0.0.1" };
            var conn = (IOUnitConnConfig)config.ConnConfig;
            conn.IOInterfaceMapDI = args[1];
            conn.IOInterfaceMapDO = args[2];
            int ret = device.Activate(config);
            if (ret != 0)
            {
                Console.WriteLine($"Activate failed: {ret}");
                return 1;
            }

            foreach (string address in args.Skip(3).Where(arg => arg != "--simul"))
                device._iOUnit.WriteDoBit(int.Parse(address), true);

            var panel = new UCIOInterfaceViewModel(env, "IO");
            panel.CMD_VisibleChanged.Execute(true);

            // Let the dispatcher run past the panel's first 100 ms poll.
            var frame = new DispatcherFrame();
            var wait = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            wait.Tick += (sender, e) => { wait.Stop(); frame.Continue = false; };
            wait.Start();
            Dispatcher.PushFrame(frame);

            foreach (DIValue row in panel.DigitalInputsView)
                Console.WriteLine($"DI {row.Address,3}  {row.ID,-14} {row.Description,-18} {(row.DIStatus ? "ON" : "off")}");
            foreach (DOValue row in panel.DigitalOutputsView)
                Console.WriteLine($"DO {row.Address,3}  {row.ID,-14} {row.Description,-18} {(row.DOStatus ? "ON" : "off")}");

            panel.CMD_VisibleChanged.Execute(false);
            device.Deactivate();
            return 0;
        }
    }
}
