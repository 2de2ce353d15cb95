using System.Windows.Controls;

namespace IxleDex.Views
{
    public partial class TitleView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads this view's XAML; its controls exist only after it runs.
        /// </summary>
        public TitleView()
        {
            InitializeComponent();
        }
    }
}
