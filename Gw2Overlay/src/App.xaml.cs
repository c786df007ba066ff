using System.Windows;

namespace Gw2Overlay
{
    /// <summary>
    /// The start: the hidden OverlordWindow opens the overlay windows. The program ends only
    /// through OverlordWindow.Shutdown.
    /// </summary>
    public partial class App : Application
    {
        private OverlordWindow _overlord;

        private void AppStartup(object sender, StartupEventArgs e)
        {
            _overlord = new OverlordWindow();
        }
    }
}
