/*
 * Shows the live IO state of one device in a WPF panel and lets the user toggle a digital output.
 * When the view reports it is visible and the device is activated, rows are built from the board's
 * DI, DO, AI and AO lists, and a 100 ms dispatcher timer starts. Each tick reads the whole digital
 * input and output arrays and copies each bit into the row whose Address indexes it. Hiding the
 * view empties the rows and stops the timer. SetBit asks for confirmation and then writes the
 * inverse of the selected output's polled status. Analog rows hold only address, ID and
 * description, since nothing here sets their status.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Control;
using Aurora.View;
using AuroraIO.Vendor.PAIX;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace AuroraIO.View
{
    /// <summary>
    /// One digital input row: Description and DIStatus go through SetProperty of
    /// NotifyPropertyChangedBase, while Address and ID are plain auto-properties assigned once when
    /// InitializeView builds the row.
    /// </summary>
    public class DIValue : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Kept as text and parsed with Convert.ToInt32 on every tick as an index into the polled
        /// array, so a row with Address "3" shows di[3].
        /// </summary>
        public string Address { get; set; }

        public string ID { get; set; }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        private bool _dIStatus;
        public bool DIStatus
        {
            get { return _dIStatus; }
            set { SetProperty(ref _dIStatus, value); }
        }
    }
    /// <summary>
    /// Digital output row with the same shape; DOStatus is both shown and read by SetBit to choose
    /// the value to write.
    /// </summary>
    public class DOValue : NotifyPropertyChangedBase
    {
        public string Address { get; set; }

        public string ID { get; set; }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        private bool _dOStatus;
        public bool DOStatus
        {
            get { return _dOStatus; }
            set { SetProperty(ref _dOStatus, value); }
        }

    }
    /// <summary>
    /// Analog input row; AIStatus is a string and nothing in this file assigns it, so it keeps its
    /// default.
    /// </summary>
    public class AIValue : NotifyPropertyChangedBase
    {
        public string Address { get; set; }

        public string ID { get; set; }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        private string _AIStatus;
        public string AIStatus
        {
            get { return _AIStatus; }
            set { SetProperty(ref _AIStatus, value); }
        }
    }
    /// <summary>
    /// Analog output row built like AIValue; AOStatus is likewise never assigned here.
    /// </summary>
    public class AOValue : NotifyPropertyChangedBase
    {
        public string Address { get; set; }

        public string ID { get; set; }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        private string _AOStatus;
        public string AOStatus
        {
            get { return _AOStatus; }
            set { SetProperty(ref _AOStatus, value); }
        }

    }

    /// <summary>
    /// Panel state for one IO device, refreshed every 100 ms by a DispatcherTimer while the view is
    /// visible.
    /// </summary>
    public class UCIOInterfaceViewModel : NotifyPropertyChangedBase
    {
        #region Log
        /// <summary>
        /// Static, so every panel instance writes through the same Logger.
        /// </summary>
        readonly static Logger Log = new Logger("IOBoardInterfaceView");
        #endregion

        #region Private Members
        readonly Aurora.Api.Manager.IDeviceManager _devManager;
        /// <summary>
        /// deviceId must name an IODevice: the as cast yields null otherwise, and the tick,
        /// VisibleChanged, SetBit and InitializeView all dereference _IO without a check.
        /// </summary>
        readonly IODevice _IO;
        #endregion

        #region Member
        /// <summary>
        /// The four row collections are emptied and refilled in place by ClearView and
        /// InitializeView, so bindings keep the same instances.
        /// </summary>
        private ObservableCollection<DIValue> _DigitalInputsView = new ObservableCollection<DIValue>();
        public ObservableCollection<DIValue> DigitalInputsView
        {
            get { return _DigitalInputsView; }
            set { SetProperty(ref _DigitalInputsView, value); }
        }

        private ObservableCollection<DOValue> _DigitalOutputsView = new ObservableCollection<DOValue>();
        public ObservableCollection<DOValue> DigitalOutputsView
        {
            get { return _DigitalOutputsView; }
            set { SetProperty(ref _DigitalOutputsView, value); }
        }

        private string _SelectedDOutputItem;
        public string SelectedDOutputItem { get { return _SelectedDOutputItem; } set { SetProperty(ref _SelectedDOutputItem, value); } }

        private int _SelectedDOutputIndex;
        public int SelectedDOutputIndex { get { return _SelectedDOutputIndex; } set { SetProperty(ref _SelectedDOutputIndex, value); } }

        private ObservableCollection<AIValue> _AnalogInputsView = new ObservableCollection<AIValue>();
        public ObservableCollection<AIValue> AnalogInputsView
        {
            get { return _AnalogInputsView; }
            set { SetProperty(ref _AnalogInputsView, value); }
        }

        private ObservableCollection<AOValue> _AnalogOutputsView = new ObservableCollection<AOValue>();
        public ObservableCollection<AOValue> AnalogOutputsView
        {
            get { return _AnalogOutputsView; }
            set { SetProperty(ref _AnalogOutputsView, value); }
        }

        private string _SelectedWOutputItem;
        public string SelectedWOutputItem { get { return _SelectedWOutputItem; } set { SetProperty(ref _SelectedWOutputItem, value); } }

        private int _SelectedWOutputIndex;
        public int SelectedWOutputIndex { get { return _SelectedWOutputIndex; } set { SetProperty(ref _SelectedWOutputIndex, value); } }

        private short _InputWORD;
        public short InputWORD { get { return _InputWORD; } set { SetProperty(ref _InputWORD, value); } }


        /// <summary>
        /// Bound to SetBit, which toggles the output at SelectedDOutputIndex.
        /// </summary>
        public ICommand CMD_SETBIT { get; }

        public ICommand CMD_SETWORD { get; }
        /// <summary>
        /// Its parameter must be a bool visibility flag; see VisibleChanged.
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }

        #endregion

        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so the
        /// handler can change bound rows directly as long as this view model is built on the UI
        /// thread.
        /// </summary>
        readonly DispatcherTimer InterfaceViewTimer;



        #region Ctor
        /// <summary>
        /// Wires the commands and the timer but starts nothing; polling begins only when
        /// VisibleChanged receives true.
        /// </summary>
        public UCIOInterfaceViewModel(IAuroraEnvironment aurora, string deviceId)
        {

            _devManager = aurora.DeviceManager;
            _IO = _devManager[deviceId] as IODevice;

            CMD_SETBIT = new DelegateCommand(SetBit);
      
            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);

            InterfaceViewTimer = new DispatcherTimer();
            InterfaceViewTimer.Tick += OnInterfaceViewMonitoring;
            InterfaceViewTimer.Interval = TimeSpan.FromMilliseconds(100);
        }
        #endregion


        #region Method
        /// <summary>
        /// Polls the board once per tick: both digital arrays are read in full first, then each row
        /// copies its own bit.
        /// </summary>
        private void OnInterfaceViewMonitoring(object sender, EventArgs e)
        {
            // In simulation no board is open, so the panel is not refreshed.
            if (!_IO.IsActivated || _IO.IsSimul) return;

            #region Monitoring

            try
            {


                // Arrays are sized from the board's reported counts. Each row's Address must parse
                // as an integer inside that range, otherwise the exception is logged and the rows
                // after it keep stale values for this tick.
                bool[] di = new bool[_IO._iOUnit.GetDICount()];
                // The array is passed by ref, so the rows index whatever array the call leaves,
                // not necessarily the one allocated above.
                _IO._iOUnit.GetDiArray(ref di);

                bool[] _do = new bool[_IO._iOUnit.GetDOCount()];
                _IO._iOUnit.GetDoArray(ref _do);

                // With 16 inputs, Address "15" reads di[15], but "16" throws. The catch then skips
                // the remaining input rows and the whole output loop, so every DO row also keeps
                // its previous status for that tick.
                foreach (DIValue iDI in DigitalInputsView)
                {
                    iDI.DIStatus = di[Convert.ToInt32(iDI.Address)];
                }

                foreach (DOValue iDO in DigitalOutputsView)
                {
                    iDO.DOStatus = _do[Convert.ToInt32(iDO.Address)];
                }

            }
            catch (Exception ex)
            {
                // The timer keeps running after a failure, so the same read is tried again on the
                // next tick.
                Log.E(ex.Message, "OnInterfaceViewMonitoring");
            }



            #endregion

        }
        /// <summary>
        /// obj is the visibility flag and must be a bool. Rows are rebuilt on show and cleared on
        /// hide, so showing again does not duplicate them.
        /// </summary>
        private void VisibleChanged(object obj)
        {
            // Unboxing cast: null or a non-bool parameter throws here, before the rows or the
            // timer are touched.
            bool isVisible = (bool)obj;

            if (isVisible)
            {
                // If the device is not activated when shown, neither the rows nor the timer start.
                if (_IO.IsActivated)
                {
                    // InitializeView appends without clearing; the ClearView call on hide keeps
                    // repeated show cycles from stacking rows.
                    InitializeView();
                    InterfaceViewTimer?.Start();
                }
            }
            else
            {
                // Tick runs on this same dispatcher, so no tick can interleave here, and a tick
                // after ClearView would find empty collections and change nothing.
                ClearView();
                InterfaceViewTimer?.Stop();
            }
        }

        /// <summary>
        /// Toggles the selected output: the bit written is the inverse of the last polled status.
        /// For example, a row showing on writes false.
        /// </summary>
        public void SetBit(object obj)
        {
            // Guards only against an empty list; the index itself is not checked against Count.
            if (DigitalOutputsView.Count > 0)
            {
                // SelectedDOutputIndex comes from the grid binding. It is -1 when nothing is
                // selected, which throws here.
                bool onOff = (DigitalOutputsView[SelectedDOutputIndex].DOStatus) ? false : true;
                // The value, address and description are captured before the dialog. If the timer
                // updates the row while the prompt is open, the write still uses the inverse of
                // the status seen at click time, e.g. a row that showed off writes true.
                string address = DigitalOutputsView[SelectedDOutputIndex].Address;
                string description = DigitalOutputsView[SelectedDOutputIndex].Description;


                var result = MessageDialog.Show(Application.Current.MainWindow, "IO Board Interface", 
                                                "Do you want to change DO of " + description + "?", 
                                                MessageDialog.Type.OKCancel);

                // Anything but Cancel goes on to write the bit.
                if (result == MessageDialog.Result.Cancel)
                {
                    return;
                }

                try
                {
                   // Address is parsed as the board bit index, and the return code of WriteDoBit
                   // is not checked.
                   _IO._iOUnit.WriteDoBit(Convert.ToInt32(address), onOff);
                }
                catch (Exception ex)
                {
                    // The exception message goes to Log.E with no feedback in the panel; while the
                    // timer runs, the row shows the board's actual state on the next tick.
                    Log.E(ex.Message, "SetBit");
                }
            }
            else
            {
                // Reached when there are no output rows, for example while the view is hidden or
                // the device lists no DO entries.
                Log.E($"DigitalOutputsView is null", "SetBit");
            }

        }

        /// <summary>
        /// Empties each collection in place rather than assigning new ones, so bound grids see the
        /// removals.
        /// </summary>
        private void ClearView()
        {
            DigitalInputsView.Clear();
            DigitalOutputsView.Clear();
            AnalogInputsView.Clear();
            AnalogOutputsView.Clear();
        }

        /// <summary>
        /// Builds rows for all four kinds in DI, DO, AI, AO order. Each call has its own try block,
        /// so a failure in one list leaves the others to load.
        /// </summary>
        private void InitializeView()
        {

            #region Initialize List   
            InitializeView(_IO._iOUnit.ListDI, InfoIO.IoType.DI);
            InitializeView(_IO._iOUnit.ListDO, InfoIO.IoType.DO);
            InitializeView(_IO._iOUnit.ListAI, InfoIO.IoType.AI);
            InitializeView(_IO._iOUnit.ListAO, InfoIO.IoType.AO);

            #endregion
        }

        /// <summary>
        /// Copies address, ID and description into view rows. Status fields start false until the
        /// first timer tick.
        /// </summary>
        private void InitializeView(List<InfoIO> listIO, InfoIO.IoType type)
        {
            // An exception partway through leaves the rows already added and skips the rest of
            // that list; a null listIO throws at the foreach and adds nothing.
            try
            {
                foreach (var iIO in listIO)
                {
                    // The target collection is chosen by the type argument, not by the entry, so
                    // every entry in the list passed in becomes the same kind of row.
                    switch (type)
                    {
                        case InfoIO.IoType.DI:
                            DIValue iDI = new DIValue();
                            iDI.Address = iIO.Address;
                            iDI.Description = iIO.Description;
                            iDI.ID = iIO.ID;

                            DigitalInputsView.Add(iDI);

                            break;
                        case InfoIO.IoType.DO:
                            DOValue iDO = new DOValue();
                            iDO.Address = iIO.Address;
                            iDO.Description = iIO.Description;
                            iDO.ID = iIO.ID;

                            DigitalOutputsView.Add(iDO);


                            break;
                        case InfoIO.IoType.AI:
                            AIValue iAI = new AIValue();
                            iAI.Address = iIO.Address;
                            iAI.Description = iIO.Description;
                            iAI.ID = iIO.ID;

                            AnalogInputsView.Add(iAI);

                            break;
                        case InfoIO.IoType.AO:
                            AOValue iAO = new AOValue();
                            iAO.Address = iIO.Address;
                            iAO.Description = iIO.Description;
                            iAO.ID = iIO.ID;

                            AnalogOutputsView.Add(iAO);

                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.E(ex.Message, "InitializeView");
            }
        }
        #endregion
    }
}
