using System.Windows.Controls;

namespace IxleDex.Views
{
    public partial class TemplateView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads this view's XAML; its controls exist only after it runs.
        /// </summary>
        public TemplateView()
        {
            InitializeComponent();
        }
    }
}
