/*
 * Hosts the IO interface view for one device. It builds a view model from the environment and
 * device ID and binds it as the data context. It forwards each visibility change to
 * CMD_VisibleChanged and passes double-clicks on the outputs list to SetBit.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Aurora;
using Aurora.Api;
using AuroraIO;
using AuroraIO.View;

namespace AuroraIO.View
{
    public partial class UCIOInterfaceView : UserControl
    {
        private UCIOInterfaceViewModel _viewModel;

        public UCIOInterfaceView(IAuroraEnvironment aurora, string deviceId)
        {
            InitializeComponent();
            _viewModel = new UCIOInterfaceViewModel(aurora, deviceId);
            DataContext = _viewModel;
            // NewValue from IsVisibleChanged arrives as an object, hence the cast to bool.
            IsVisibleChanged += (sender, e) => _viewModel.CMD_VisibleChanged.Execute((bool)e.NewValue);
        }

        private void DOOutputsView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _viewModel.SetBit(e);
        }
    }
}
