/*
 * Lets the user bring traffic data into a project either from a remote device or from a local
 * file. The remote route and Cancel only publish messages, so a subscriber decides what actually
 * opens or closes. The local route shows a single-file picker limited to .wtrb and .csv files and
 * passes the chosen path to Record.ProcessRecordsFromFile. The last-used folder is kept in
 * FileUtils.LastDirectory, so the next picker opens there.
 */
using System.ComponentModel.Composition;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;
using Microsoft.Win32;

namespace IxleDex.ViewModels
{
    [Export(typeof(AddTrafficDataControllerViewModel))]
    public class AddTrafficDataControllerViewModel : Screen
    {
        private bool ForExistingProject;

        public AddTrafficDataControllerViewModel(bool forExistingProject = false)
        {
            ForExistingProject = forExistingProject;
        }

        public void RemoteBegin()
        {
            // Opens nothing itself: EditProjectViewModel handles this message by swapping its
            // secondary modal for the IP-based controller.
            Events.Manager.PublishOnUIThread(Messages.OpenModalAddTrafficDataIP);
        }

        public void LocalOpenFile()
        {
            var openFileDialog = new OpenFileDialog
                                 {
                                     InitialDirectory = FileUtils.LastDirectory
                                   , Filter = "Traffic Data Files (*.wtrb, *.csv)|*.wtrb;*.csv"
                                   , Title = "Import Traffic Data"
                                   , Multiselect = false
                                 };
            var result = openFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true means a file was
            // chosen; false or null means the user dismissed the picker.
            if (result == true && result.HasValue)
            {
                // The folder is stored before the file is processed, so it is remembered whatever
                // the processing does.
                FileUtils.LastDirectory = Path.GetDirectoryName(openFileDialog.FileName);
                Record.ProcessRecordsFromFile(openFileDialog.FileName, false, false, null);
            }
        }

        public void Cancel()
        {
            // Published as the secondary-modal caution because this controller is shown as
            // EditProjectViewModel's secondary modal.
            Events.Manager.PublishOnUIThread(Messages.CautionImportedRecordsSecondary);
        }
    }
}
