/*
 * Lets the user pick an IANA time zone for records awaiting import, defaulting to the local zone.
 * It then either converts the choice to a Windows time zone and hands it to
 * Record.ProcessRecordsWithTimeZone, or cancels the records being processed.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Date;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
	[Export(typeof(AddTrafficRequestTimeZoneViewModel))]
	public class AddTrafficRequestTimeZoneViewModel : Screen
	{
		/// <summary>
		/// Builds a new collection from TimeZone.Identifiers on every read.
		/// </summary>
		public BindableCollection<string> TimeZoneIdentifiers { get { return new BindableCollection<string>(TimeZone.Identifiers); } }

		private string _selectedTimeZoneIdentifier;
		public string SelectedTimeZoneIdentifier
		{
			get { return _selectedTimeZoneIdentifier; }
			set
			{
				_selectedTimeZoneIdentifier = value;
				NotifyOfPropertyChange(() => SelectedTimeZoneIdentifier);
			}
		}

		public AddTrafficRequestTimeZoneViewModel()
		{
			SelectedTimeZoneIdentifier = TimeZone.Local.IANA.Id;
		}

		public void CancelImport()
		{
			Record.CancelActivelyProcessingRecords();
		}

		public void SetTimeZone()
		{
			Record.ProcessRecordsWithTimeZone(TimeZone.GetWindowsTimeZoneFromIANATimeZoneID(SelectedTimeZoneIdentifier));
		}
	}
}
