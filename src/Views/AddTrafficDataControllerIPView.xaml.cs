using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IxleDex.Views
{
    /// <summary>
    /// Interaction logic for AddTrafficDataControllerIPView.xaml
    /// </summary>
    public partial class AddTrafficDataControllerIPView : UserControl
    {
        public AddTrafficDataControllerIPView()
        {
            InitializeComponent();

            // Set focus to first text box on load.
            // (.Focus() doesn't work off of load event but works off a timer set for .1 seconds)
            DispatcherTimer dispatchTimer = null;
            // The handler stops the timer, so focus is set once, 100 ms after construction; the
            // variable is declared first so the lambda can reach it.
            dispatchTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100), DispatcherPriority.Normal, (sender, e) =>
            {
                IPAddressPart1.Focus();
                dispatchTimer.Stop();

            }, Dispatcher.CurrentDispatcher);
            dispatchTimer.Start();
        }
    }
}
