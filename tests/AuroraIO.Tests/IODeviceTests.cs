/*
 * Tests IODevice against the static in-memory Ajin and PAIX libraries as a host would use it. Each
 * test instance gets its own temp folder, environment and device registered as "IO". Config writes
 * the DI and DO CSV tables into that folder and returns a config for the chosen board type; the
 * test then calls Activate and checks the unit's lists, reads, writes, lookups or panel rows.
 * Because the board state is static, tests switch off the inputs and outputs they set and the
 * constructor restores the Ajin board, while Dispose deactivates the device and deletes the
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Aurora.Api;
using AuroraIO.View;
using PAIX_NMF_DEV;
using Xunit;

// The board stand-ins are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AuroraIO.Tests
{
    /// <summary>
    /// Drives IODevice as the host does: an environment, the device registered in it, and
    /// Activate with a config whose tables the test writes. Index differs from list position.
    /// </summary>
    public class IODeviceTests : IDisposable
    {
        /// <summary>
        /// Columns are Index,Address,ID,Description; Index 10 and 11, list positions 0 and 1 and
        /// Addresses 3 and 20 all differ, so a lookup by the wrong one shows up.
        /// </summary>
        private const string DI_ROWS = "10,3,DI_START,Start\n11,20,DI_DOOR,Door";
        private const string DO_ROWS = "4,2,DO_LAMP,Lamp\n9,7,DO_BUZZER,Buzzer";

        /// <summary>
        /// A new folder per instance keeps one test's tables away from another's.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly AuroraEnvironment _env = new AuroraEnvironment();
        private readonly IODevice _device;

        public IODeviceTests()
        {
            // FailedOpen sets this static flag to false; resetting it here stops that from
            // reaching later tests.
            CAXL.BoardPresent = true;
            Directory.CreateDirectory(_dir);
            _device = new IODevice(_env, "IO");
            _env.DeviceManager.Register(_device);
        }

        public void Dispose()
        {
            // Ajin's test shows Deactivate closes the board, so the static open state does not
            // carry into the next test.
            _device.Deactivate();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// diRows lets a test write a malformed DI table; the DO table is always DO_ROWS.
        /// </summary>
        private IOUnitConfig Config(eIOBoardType boardType, string diRows = DI_ROWS)
        {
            var config = new IOUnitConfig { BoardType = boardType, DIDOIP = "127.0.0.1" };
            var conn = (IOUnitConnConfig)config.ConnConfig;
            conn.IOInterfaceMapDI = Path.Combine(_dir, "DI.csv");
            conn.IOInterfaceMapDO = Path.Combine(_dir, "DO.csv");
            // The header line comes first and each file ends with a newline.
            File.WriteAllText(conn.IOInterfaceMapDI, "Index,Address,ID,Description\n" + diRows + "\n");
            File.WriteAllText(conn.IOInterfaceMapDO, "Index,Address,ID,Description\n" + DO_ROWS + "\n");
            return config;
        }

        [Fact]
        public void AjinBoard_ReadsWritesAndReloadsWithoutDuplicates()
        {
            IOUnitConfig config = Config(eIOBoardType.Ajin);
            Assert.Equal(0, _device.Activate(config));
            IOUnit unit = _device._iOUnit;
            Assert.True(_device.IsConnected());
            Assert.Equal(2, unit.ListDI.Count);
            Assert.Equal(2, unit.ListDO.Count);

            // Channel 7 is read straight back from the library, showing the index goes through
            // unchanged as the library offset; it is then switched off because output state is
            // static.
            Assert.Equal(0, unit.WriteDoBit(7, true));
            uint output = 0;
            CAXD.AxdoReadOutport(7, ref output);
            Assert.Equal(1u, output);
            unit.WriteDoBit(7, false);

            // Module 1's interrupt is enabled, so the rising input runs InterruptCallbackFunction.
            CAXD.SetInput(20, true);
            bool bit = false;
            Assert.Equal(0, unit.ReadDiBit(20, ref bit));
            Assert.True(bit);
            // Two modules of 16 points each make GetDICount 32.
            bool[] inputs = new bool[unit.GetDICount()];
            Assert.Equal(0, unit.GetDiArray(ref inputs));
            // The input is cleared before the asserts, so a failing assert cannot leave it on for
            // later tests.
            CAXD.SetInput(20, false);
            Assert.Equal(32, inputs.Length);
            Assert.True(inputs[20]);
            Assert.False(inputs[3]);

            // Deactivate must empty both lists and close the board; activating the same config
            // again gives 2 rows rather than 4, so reloading does not append.
            Assert.Equal(0, _device.Deactivate());
            Assert.Empty(unit.ListDI);
            Assert.Empty(unit.ListDO);
            Assert.False(_device.IsConnected());
            Assert.Equal(0, _device.Activate(config));
            Assert.Equal(2, _device._iOUnit.ListDI.Count);
        }

        [Fact]
        public void PaixBoard_WritesAnOutputAndReadsAnInput()
        {
            Assert.Equal(0, _device.Activate(Config(eIOBoardType.PAIX)));
            IOUnit unit = _device._iOUnit;
            Assert.True(_device.IsConnected());

            // For PAIX the index is the pin: writing pin 2 shows up as element 2 of the whole DO
            // fetch.
            Assert.Equal(0, unit.WriteDoBit(2, true));
            bool[] outputs = new bool[unit.GetDOCount()];
            Assert.Equal(0, unit.GetDoArray(ref outputs));
            unit.WriteDoBit(2, false);
            Assert.True(outputs[2]);

            // ReadDiBit(20) fetches all 32 inputs and returns element 20.
            NMF.SetInput(20, true);
            bool on = unit.ReadDiBit(20);
            NMF.SetInput(20, false);
            Assert.True(on);
        }

        [Fact]
        public void Simulation_LoadsTablesWithoutOpeningTheBoard()
        {
            // In simulation the tables still load, but AxlOpen is never called.
            _device.IsSimul = true;
            Assert.Equal(0, _device.Activate(Config(eIOBoardType.Ajin)));
            Assert.Equal(2, _device._iOUnit.ListDO.Count);
            Assert.Equal(0, CAXL.AxlIsOpened());
        }

        [Fact]
        public void FailedOpen_ReturnsTheBoardCodeAndLoadsNothing()
        {
            // With no board AxlOpen fails; Activate returns that code, IsActivated stays false and
            // no table row is loaded.
            CAXL.BoardPresent = false;
            Assert.NotEqual(0, _device.Activate(Config(eIOBoardType.Ajin)));
            Assert.False(_device.IsActivated);
            Assert.Empty(_device._iOUnit.ListDI);
        }

        [Fact]
        public void Tables_MissingFileOrEmptyPathLoadsNothingAndAShortRowThrows()
        {
            IOUnitConfig config = Config(eIOBoardType.Ajin);
            ((IOUnitConnConfig)config.ConnConfig).IOInterfaceMapDI = Path.Combine(_dir, "none", "DI.csv");
            Assert.Equal(0, _device.Activate(config));
            Assert.Empty(_device._iOUnit.ListDI);
            Assert.Equal(2, _device._iOUnit.ListDO.Count);
            _device.Deactivate();

            ((IOUnitConnConfig)config.ConnConfig).IOInterfaceMapDI = "";
            Assert.Equal(0, _device.Activate(config));
            Assert.Empty(_device._iOUnit.ListDI);
            _device.Deactivate();

            // A row of three fields makes Activate throw exactly Exception, since Assert.Throws
            // does not accept subclasses.
            Assert.Throws<Exception>(() => _device.Activate(Config(eIOBoardType.Ajin, "10,3,DI_START")));
        }

        [Fact]
        public void Lookups_ByIdAndByListPosition()
        {
            _device.IsSimul = true;
            // Simulation, so the lookups need no open board.
            _device.Activate(Config(eIOBoardType.PAIX));
            IOUnit unit = _device._iOUnit;
            // GetDoIndex returns the Index column of the row with that ID, or -1 when none
            // matches, while GetDiID takes a list position, so 1 is the second row.
            Assert.Equal(9, unit.GetDoIndex("DO_BUZZER"));
            Assert.Equal(-1, unit.GetDoIndex("DO_NONE"));
            Assert.Equal("DI_DOOR", unit.GetDiID(1));
        }

        [Fact]
        public void GetConditionList_ParsesTermsAndRejectsAShortOne()
        {
            // Terms are split on & and |, each as type, number or state name, then true or false;
            // the expected results show an unknown state name such as OTHER yields READY and a
            // term of two parts throws.
            var list = new InfoIO().GetConditionList("DI_5_true&DO_2_false|STATE_RUN_true&STATE_OTHER_false");
            Assert.Equal(4, list.Count);
            Assert.Equal(InfoIO.ConditionInfo.eConditionType.DI, list[0].ConditionType);
            Assert.Equal(5, list[0].IoNumber);
            Assert.True(list[0].LogicType);
            Assert.Equal(InfoIO.ConditionInfo.eConditionType.DO, list[1].ConditionType);
            Assert.Equal(2, list[1].IoNumber);
            Assert.False(list[1].LogicType);
            Assert.Equal(InfoIO.ConditionInfo.eConditionType.STATE, list[2].ConditionType);
            Assert.Equal(InfoIO.eReactiveLayerStateType.RUN, list[2].MachineState);
            Assert.Equal(InfoIO.eReactiveLayerStateType.READY, list[3].MachineState);

            Assert.Throws<Exception>(() => new InfoIO().GetConditionList("DI_5"));
        }

        [Fact]
        public void ChangeChecker_ReportsEachTransitionOnceAndOnlyTheWatchedEdge()
        {
            // New GUID keys, because the checker's state is static and outlives each test.
            string door = Guid.NewGuid().ToString(), lamp = Guid.NewGuid().ToString();
            // Expected for one key: the first true gives false, a repeat gives true, a further
            // repeat false, and a switch to false true.
            Assert.False(IODevice.ChangeChecker.IsChangedBool(door, true));
            Assert.True(IODevice.ChangeChecker.IsChangedBool(door, true));
            Assert.False(IODevice.ChangeChecker.IsChangedBool(door, true));
            Assert.True(IODevice.ChangeChecker.IsChangedBool(door, false));

            // Watching for true: the first true gives false, the second true, a false gives false,
            // and true again gives true.
            Assert.False(IODevice.ChangeChecker.IsChangedBoolMonitoring(lamp, true, true));
            Assert.True(IODevice.ChangeChecker.IsChangedBoolMonitoring(lamp, true, true));
            Assert.False(IODevice.ChangeChecker.IsChangedBoolMonitoring(lamp, false, true));
            Assert.True(IODevice.ChangeChecker.IsChangedBoolMonitoring(lamp, true, true));
        }

        [Fact]
        public void Panel_ShowsRowsPollsStatusAndClearsOnHide()
        {
            // The device is registered but not activated yet, so showing the panel lists no rows.
            var panel = new UCIOInterfaceViewModel(_env, "IO");
            panel.CMD_VisibleChanged.Execute(true);
            Assert.Empty(panel.DigitalInputsView);

            _device.Activate(Config(eIOBoardType.Ajin));
            // 20 is DI_DOOR's address, so after the poll row 1 shows on and row 0, at address 3,
            // shows off.
            CAXD.SetInput(20, true);
            // Showing the panel again after Activate reloads the rows in table order, with Address
            // as shown text.
            panel.CMD_VisibleChanged.Execute(true);
            Assert.Equal(new[] { "DI_START", "DI_DOOR" }, panel.DigitalInputsView.Select(row => row.ID));
            Assert.Equal(new[] { "2", "7" }, panel.DigitalOutputsView.Select(row => row.Address));

            // Let the dispatcher run past the first 100 ms poll.
            var frame = new DispatcherFrame();
            // PushFrame runs this thread's dispatcher until the 300 ms timer ends the frame,
            // leaving room for the panel's 100 ms poll.
            var wait = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            wait.Tick += (sender, e) => { wait.Stop(); frame.Continue = false; };
            wait.Start();
            Dispatcher.PushFrame(frame);
            // Cleared before the asserts; the rows already hold the polled status.
            CAXD.SetInput(20, false);
            Assert.False(panel.DigitalInputsView[0].DIStatus);
            Assert.True(panel.DigitalInputsView[1].DIStatus);

            // Hiding the panel must clear both views.
            panel.CMD_VisibleChanged.Execute(false);
            Assert.Empty(panel.DigitalInputsView);
            Assert.Empty(panel.DigitalOutputsView);
        }
    }
}
