/*
 * Builds the edit-project view and focuses the title field once, a short delay after construction.
 */
using System;
using System.Windows.Threading;
namespace IxleDex.Views
{
    public partial class EditProjectView
    {
        public EditProjectView()
        {
            InitializeComponent();

            DispatcherTimer dispatchTimer = null;

            // The timer is declared before assignment so the delegate can capture and stop it
            // after the first tick.
            dispatchTimer = new DispatcherTimer(new TimeSpan(1000000), DispatcherPriority.Normal, delegate {
                DisplayProjectTitle.Focus();
                dispatchTimer.Stop();
            }, Dispatcher.CurrentDispatcher);

            dispatchTimer.Start();
        }
    }
}
