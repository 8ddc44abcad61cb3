/*
 * Shows the current time as HH:mm in TBlockTime, refreshed every five seconds starting at once.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SilverlightSIPClient
{
	public partial class UCDisplay : UserControl
    {
        private Timer clocktimer = null;
        public MainPage owner;

        public UCDisplay()
        {
            InitializeComponent();

            clocktimer = new Timer(ClockTick, null, 0, 5000);
        }

        private void ClockTick(object d)
        {
            // The timer callback runs off the UI thread, so the text is set through the
            // Dispatcher.
            Dispatcher.BeginInvoke(() => TBlockTime.Text = System.DateTime.Now.ToString("HH:mm"));
        }


    }
}
