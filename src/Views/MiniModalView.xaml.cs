using System.Windows.Controls;

namespace IxleDex.Views
{
    public partial class MiniModalView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads this view's XAML; its controls exist only after it runs.
        /// </summary>
        public MiniModalView()
        {
            InitializeComponent();
        }
    }
}
