// Stand-in for the machine-control host program, which can't be had here: the device base
// class, environment, device manager, configs, logger and panel helpers that the plug-in uses.
// Plain and working; only the members the plug-in calls, plus what a host's part needs to
// create an environment and register a device in it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Aurora.Api.Manager;

namespace Aurora.Api
{
    public interface IConnConfig
    {
    }

    public interface IDeviceConfig
    {
        IConnConfig ConnConfig { get; set; }
    }

    public interface IAuroraEnvironment
    {
        IDeviceManager DeviceManager { get; }
    }

    public class AuroraEnvironment : IAuroraEnvironment
    {
        public DeviceManager DeviceManager { get; } = new DeviceManager();
        IDeviceManager IAuroraEnvironment.DeviceManager => DeviceManager;
    }

    /// <summary>
    /// A device the host activates with its config; IsActivated follows a 0 result.
    /// </summary>
    public abstract class Device
    {
        public string DeviceId { get; set; }
        public bool IsSimul { get; set; }
        public bool IsActivated { get; private set; }

        public int Activate(IDeviceConfig config)
        {
            int ret = DoActivate(config);
            if (ret == 0)
                IsActivated = true;
            return ret;
        }

        public int Deactivate()
        {
            int ret = DoDeactivate();
            if (ret == 0)
                IsActivated = false;
            return ret;
        }

        protected abstract int DoActivate(IDeviceConfig config);
        protected abstract int DoDeactivate();
    }

    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void I(string message, string method) { Write("I", message, method); }
        public void W(string message, string method) { Write("W", message, method); }
        public void E(string message, string method) { Write("E", message, method); }

        private void Write(string level, string message, string method)
        {
            Console.WriteLine($"[{level}] {_name}.{method}: {message}");
        }
    }
}

namespace Aurora.Api.Manager
{
    public interface IDeviceManager
    {
        Device this[string deviceId] { get; }
    }

    public class DeviceManager : IDeviceManager
    {
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();

        public Device this[string deviceId]
        {
            get { return _devices.TryGetValue(deviceId, out Device device) ? device : null; }
        }

        public void Register(Device device)
        {
            _devices[device.DeviceId] = device;
        }
    }
}

namespace AuroraDeviceCommon.Utils
{
    /// <summary>
    /// The plug-in only constructs it.
    /// </summary>
    public class MicroTimer
    {
    }
}

namespace Aurora
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Aurora.Api.Control
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) { return true; }

        public void Execute(object parameter) { _execute(parameter); }
    }
}

namespace Aurora.View
{
    public static class MessageDialog
    {
        public enum Type { OKCancel }
        public enum Result { OK, Cancel }

        public static Result Show(Window owner, string title, string message, Type type)
        {
            return MessageBox.Show(owner, message, title, MessageBoxButton.OKCancel) == MessageBoxResult.OK
                ? Result.OK : Result.Cancel;
        }
    }
}
