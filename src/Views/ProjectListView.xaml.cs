using System.Windows.Controls;

namespace IxleDex.Views
{
    public partial class ProjectListView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads this view's XAML; its controls exist only after it runs.
        /// </summary>
        public ProjectListView()
        {
            InitializeComponent();
        }
    }
}
