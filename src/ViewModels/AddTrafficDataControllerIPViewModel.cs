using System.ComponentModel.Composition;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
	[Export(typeof(AddTrafficDataControllerIPViewModel))]
	public class AddTrafficDataControllerIPViewModel : Screen
	{
		private bool ForExistingProject;

		public AddTrafficDataControllerIPViewModel(bool forExistingProject = false)
		{
			// Reset on each construction; the success callback in RetrieveData sets it again.
			Classifier.LastIP = IPAddress.Parse("0.0.0.0");

			// The fields start empty rather than null because each setter passes the value to
			// Regex.Replace, which throws on null.
			IPAddressPart1 = "";
			IPAddressPart2 = "";
			IPAddressPart3 = "";
			IPAddressPart4 = "";

			ForExistingProject = forExistingProject;

			if (ForExistingProject)
			{
				byte[] lastIPAddressBytes = Project.ActiveProject.LastIP.GetAddressBytes();

				if (lastIPAddressBytes.Length == 4)     // Should always be 4 anyway
				{
					if (lastIPAddressBytes[0] != 0)
					{
						IPAddressPart1 = lastIPAddressBytes[0].ToString();
						IPAddressPart2 = lastIPAddressBytes[1].ToString();
						IPAddressPart3 = lastIPAddressBytes[2].ToString();
						IPAddressPart4 = lastIPAddressBytes[3].ToString();
					}
				}
			}

			// When Flags.DEBUG is set, a fixed address overrides both the blank and the prefilled
			// values.
			if (Flags.DEBUG)
			{
				IPAddressPart1 = "10";
				IPAddressPart2 = "0";
				IPAddressPart3 = "0";
				IPAddressPart4 = "237";
			}
		}

		public void Cancel()
		{
			Events.Manager.PublishOnUIThread(Messages.CautionImportedRecordsSecondary);
		}

		private IPAddress CollectorIPAddress
		{
			get
			{
				// Parsing stops at the first bad part. The first octet must be 1–255 and the
				// others 0–255, and digit strings too long for int fail TryParse. Example: "192",
				// "168", "1", "300" fails on the last part and yields 0.0.0.0.
				int ipIntPart1 = 0, ipIntPart2 = 0, ipIntPart3 = 0, ipIntPart4 = 0;

				bool result =
					int.TryParse(_ipAddressPart1, out ipIntPart1) && ipIntPart1 > 0 && ipIntPart1 < 256 &&
					int.TryParse(_ipAddressPart2, out ipIntPart2) && ipIntPart2 >= 0 && ipIntPart2 < 256 &&
					int.TryParse(_ipAddressPart3, out ipIntPart3) && ipIntPart3 >= 0 && ipIntPart3 < 256 &&
					int.TryParse(_ipAddressPart4, out ipIntPart4) && ipIntPart4 >= 0 && ipIntPart4 < 256;

				if (result && !(ipIntPart1 == 255 && ipIntPart2 == 255 && ipIntPart3 == 255 && ipIntPart4 == 255))
				{
					return IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}", ipIntPart1, ipIntPart2, ipIntPart3, ipIntPart4));
				}
				else
				{
					return IPAddress.Parse("0.0.0.0");
				}
			}
		}

		private string _ipAddressPart1;
		public string IPAddressPart1
		{
			get
			{
				return _ipAddressPart1;
			}

			set
			{
				// Non-digits are stripped. If anything was removed, the setter calls itself once
				// with the cleaned text, which then takes the else branch, so the change is
				// announced only once. Example: "1a2" is stored as "12".
				string newValue = Regex.Replace(value, "[^0-9]", "");

				if (value != newValue)
				{
					IPAddressPart1 = newValue;
				}
				else
				{
					_ipAddressPart1 = value;
					NotifyOfPropertyChange(() => IPAddressPart1);
					NotifyOfPropertyChange(() => CanRetrieveData);
				}
			}
		}

		private string _ipAddressPart2;
		public string IPAddressPart2
		{
			get
			{
				return _ipAddressPart2;
			}

			set
			{
				// Same digit-only rule as IPAddressPart1.
				string newValue = Regex.Replace(value, "[^0-9]", "");

				if (value != newValue)
				{
					IPAddressPart2 = newValue;
				}
				else
				{
					_ipAddressPart2 = value;
					NotifyOfPropertyChange(() => IPAddressPart2);
					NotifyOfPropertyChange(() => CanRetrieveData);
				}
			}
		}

		private string _ipAddressPart3;
		public string IPAddressPart3
		{
			get
			{
				return _ipAddressPart3;
			}

			set
			{
				// Same digit-only rule as IPAddressPart1.
				string newValue = Regex.Replace(value, "[^0-9]", "");

				if (value != newValue)
				{
					IPAddressPart3 = newValue;
				}
				else
				{
					_ipAddressPart3 = value;
					NotifyOfPropertyChange(() => IPAddressPart3);
					NotifyOfPropertyChange(() => CanRetrieveData);
				}
			}
		}

		private string _ipAddressPart4;
		public string IPAddressPart4
		{
			get
			{
				return _ipAddressPart4;
			}

			set
			{
				// Same digit-only rule as IPAddressPart1.
				string newValue = Regex.Replace(value, "[^0-9]", "");

				if (value != newValue)
				{
					IPAddressPart4 = newValue;
				}
				else
				{
					_ipAddressPart4 = value;
					NotifyOfPropertyChange(() => IPAddressPart4);
					NotifyOfPropertyChange(() => CanRetrieveData);
				}
			}
		}

		public bool CanRetrieveData
		{
			// Caliburn guard for RetrieveData; every part setter raises its change, so the button
			// follows the text.
			get { return (CollectorIPAddress.ToString() != "0.0.0.0") ? true : false; }
		}

		public void RetrieveData()
		{
			// The start message goes out on the UI thread before Classifier.Connect moves to a
			// background task, so the UI is not blocked while it connects.
			Events.Manager.PublishOnUIThread(Messages.AddTrafficRemoteStart);

			Task.Factory.StartNew(() =>
			{
				Classifier.Connect(Classifier.ClassifierAction.RetrieveRecords, CollectorIPAddress, (success, fileName) =>
				{
					if (success)
					{
						// CollectorIPAddress is read again here from the current field text;
						// nothing in this callback runs on failure.
						Classifier.LastIP = CollectorIPAddress;

						Record.ProcessRecordsFromFile(fileName, true);
					}
				});
			});
		}
	}
}
