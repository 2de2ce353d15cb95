/*
 * Edits a chart's annotation options: a percentile line and a speed-limit line, each with a value
 * and an on/off switch. Every setter writes straight through to the shared ChartSettingsViewModel
 * passed in, so that object holds the live settings while this page only mirrors them. The
 * navigation and help actions publish messages on the UI thread instead of acting directly.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
	[Export(typeof(ChartSettingsAnnotationsViewModel))]
	public class ChartSettingsAnnotationsViewModel : Screen
	{
		private ChartSettingsViewModel MasterChartSettings;

		private int _percentile;
		private bool _percentileActive;
		private int _speedLimit;
		private bool _speedLimitActive;

		public ChartSettingsAnnotationsViewModel(ChartSettingsViewModel masterChartSettings)
		{
			// This must be set before the properties below, because their setters write back into
			// it; the loads copy the master's values and write the same values back.
			MasterChartSettings = masterChartSettings;

			Percentile = MasterChartSettings.Percentile;
			PercentileActive = MasterChartSettings.PercentileActive;
			SpeedLimit = MasterChartSettings.SpeedLimit;
			SpeedLimitActive = MasterChartSettings.SpeedLimitActive;
		}

		public void ShowGeneralSettings()
		{
			Events.Manager.PublishOnUIThread(Messages.ChartSettingsShowGeneralSettings);
		}

		public void ShowDateSettings()
		{
			Events.Manager.PublishOnUIThread(Messages.ChartSettingsShowDateSettings);
		}

		/// <summary>
		/// The name is logged and then mapped to a help message; an unrecognised name is only
		/// logged.
		/// </summary>
		public void ShowHelp(string Name)
		{
			Log.Info(Name);
			if (Name == "HelpPercentile")
				Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsAnnotationsPercentile);
			else if (Name == "HelpSpeedLimit")
				Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsAnnotationsSpeedLimit);
		}

		public void HideHelp()
		{
			Events.Manager.PublishOnUIThread(Messages.CloseHelpModal);
		}

		public string PercentileAsString { get; set; }
		public int Percentile
		{
			get { return _percentile; }
			set
			{
				_percentile = value;
				MasterChartSettings.Percentile = _percentile;
				// Rebuilt on each change, so 90 becomes "90 %"; its own setter raises no
				// notification.
				PercentileAsString = string.Format("{0} %", _percentile);
				NotifyOfPropertyChange(() => Percentile);
				NotifyOfPropertyChange(() => PercentileAsString);
			}
		}

		public bool PercentileActive
		{
			get { return _percentileActive; }
			set
			{
				_percentileActive = value;
				MasterChartSettings.PercentileActive = _percentileActive;
				NotifyOfPropertyChange(() => PercentileActive);
			}
		}

		public int SpeedLimit
		{
			get { return _speedLimit; }
			set
			{
				_speedLimit = value;
				MasterChartSettings.SpeedLimit = _speedLimit;
				NotifyOfPropertyChange(() => SpeedLimit);
			}
		}

		public bool SpeedLimitActive
		{
			get { return _speedLimitActive; }
			set
			{
				_speedLimitActive = value;
				MasterChartSettings.SpeedLimitActive = _speedLimitActive;
				NotifyOfPropertyChange(() => SpeedLimitActive);
			}
		}

		public string ProjectMeasurement
		{
			// Read from the active project on each get, with no change notification.
			get { return Project.ActiveProject.Measurement.ToString(); }
		}
	}
}
