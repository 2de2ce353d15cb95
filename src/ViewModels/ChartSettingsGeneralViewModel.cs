/*
 * Edits the general chart filters: a speed range on a slider, the travel directions and the
 * vehicle types. Like the annotations page, it writes every change through to the shared
 * ChartSettingsViewModel. The setters keep two rules: the selection start never passes the end,
 * and at least one direction and one vehicle type stay checked, so unchecking the last one checks
 * another. The constructor loads values from the master in an order that lets those rules see
 * consistent state.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
	[Export(typeof(ChartSettingsGeneralViewModel))]
	public class ChartSettingsGeneralViewModel : Screen
	{
		private ChartSettingsViewModel MasterChartSettings;

		private double _speedSliderMinimum;
		private double _speedSliderMaximum;
		private double _speedSliderSelectionStart;
		private double _speedSliderSelectionEnd;
		private bool _directionApproachChecked;
		private bool _directionDepartChecked;
		private bool _vehicleCarChecked;
		private bool _vehicleTruckChecked;
		private bool _vehicleMotorcycleChecked;

		public ChartSettingsGeneralViewModel(ChartSettingsViewModel masterChartSettings)
		{
			MasterChartSettings = masterChartSettings;

			SpeedSliderMinimum = MasterChartSettings.SpeedSliderMinimum;
			SpeedSliderMaximum = MasterChartSettings.SpeedSliderMaximum;
			// The end is seeded before the start is set, because the start setter clamps to the
			// current end. Example with minimum 0, start 20 and end 60: when seeded, start becomes
			// Min(20, 60) = 20; unseeded, the end would still be 0 and start would become Min(20,
			// 0) = 0.
			_speedSliderSelectionEnd = MasterChartSettings.SpeedSliderSelectionEnd;
			SpeedSliderSelectionStart = MasterChartSettings.SpeedSliderSelectionStart;
			SpeedSliderSelectionEnd = MasterChartSettings.SpeedSliderSelectionEnd;
			// Presetting the backing fields to true means that, while loading, a false from the
			// master is never judged the last checked option. The forcing rule then fires only if
			// the master itself has none checked.
			_directionApproachChecked = true;
			_directionDepartChecked = true;
			DirectionApproachChecked = MasterChartSettings.DirectionApproachChecked;
			DirectionDepartChecked = MasterChartSettings.DirectionDepartChecked;
			_vehicleCarChecked = true;
			_vehicleTruckChecked = true;
			_vehicleMotorcycleChecked = true;
			VehicleCarChecked = MasterChartSettings.VehicleCarChecked;
			VehicleTruckChecked = MasterChartSettings.VehicleTruckChecked;
			VehicleMotorcycleChecked = MasterChartSettings.VehicleMotorcycleChecked;
		}

		public void ShowDateSettings()
		{
			Events.Manager.PublishOnUIThread(Messages.ChartSettingsShowDateSettings);
		}

		public void ShowAnnotationSettings()
		{
			Events.Manager.PublishOnUIThread(Messages.ChartSettingsShowAnnotationSettings);
		}

		public void ShowHelp(string Name)
		{
			Log.Info(Name);
			if (Name == "HelpSpeedRange")
				Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsGeneralSpeedRange);
			else if (Name == "HelpVehicleTypes")
				Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsGeneralVehicleTypes);
			else if (Name == "HelpDirection")
				Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsGeneralDirection);
		}

		public void HideHelp()
		{
			Events.Manager.PublishOnUIThread(Messages.CloseHelpModal);
		}

		public double SpeedSliderMinimum
		{
			get { return _speedSliderMinimum; }
			private set
			{
				_speedSliderMinimum = value;
				NotifyOfPropertyChange(() => SpeedSliderMinimum);
			}
		}

		public double SpeedSliderMaximum
		{
			get { return _speedSliderMaximum; }
			private set
			{
				_speedSliderMaximum = value;
				NotifyOfPropertyChange(() => SpeedSliderMaximum);
			}
		}

		public double SpeedSliderSelectionStart
		{
			get { return _speedSliderSelectionStart; }
			set
			{
				// The clamp applies only while the end is at or above the slider minimum. Example:
				// with the end at 50, a value of 70 stores 50.
				if (SpeedSliderSelectionEnd >= SpeedSliderMinimum)
					_speedSliderSelectionStart = Math.Min(value, SpeedSliderSelectionEnd);
				else
					_speedSliderSelectionStart = value;
				MasterChartSettings.SpeedSliderSelectionStart = _speedSliderSelectionStart;
				NotifyOfPropertyChange(() => SpeedSliderSelectionStart);
				NotifyOfPropertyChange(() => SpeedSliderSelectionStartAsString);
				NotifyOfPropertyChange(() => CanMaximizeSpeedSlider);
			}
		}

		public string SpeedSliderSelectionStartAsString
		{
			// The cast truncates, so 45.7 shows as "45".
			get { return ((int)SpeedSliderSelectionStart).ToString(); }
		}

		public double SpeedSliderSelectionEnd
		{
			get { return _speedSliderSelectionEnd; }
			set
			{
				// The end cannot drop below the start: with the start at 30, a value of 10 stores
				// 30.
				_speedSliderSelectionEnd = Math.Max(value, SpeedSliderSelectionStart);
				MasterChartSettings.SpeedSliderSelectionEnd = _speedSliderSelectionEnd;
				NotifyOfPropertyChange(() => SpeedSliderSelectionEnd);
				NotifyOfPropertyChange(() => SpeedSliderSelectionEndAsString);
				NotifyOfPropertyChange(() => CanMaximizeSpeedSlider);
			}
		}

		public string SpeedSliderSelectionEndAsString
		{
			get { return ((int)SpeedSliderSelectionEnd).ToString(); }
		}

		public bool CanMaximizeSpeedSlider
		{
			// True when the selection is narrower than the full slider range; both selection
			// setters raise it.
			get { return (SpeedSliderSelectionStart > SpeedSliderMinimum || SpeedSliderSelectionEnd < SpeedSliderMaximum) ? true : false; }
		}

		public void MaximizeSpeedSlider()
		{
			// The start goes first. Because the end is still at or above the minimum, Min(minimum,
			// end) yields the minimum, and then the end is raised to the maximum.
			SpeedSliderSelectionStart = SpeedSliderMinimum;
			SpeedSliderSelectionEnd = SpeedSliderMaximum;
		}

		public bool DirectionApproachChecked
		{
			get { return _directionApproachChecked; }
			set
			{
				_directionApproachChecked = value;
				MasterChartSettings.DirectionApproachChecked = _directionApproachChecked;
				NotifyOfPropertyChange(() => DirectionApproachChecked);
				// Unchecking the last direction re-checks the other one, so at least one stays on.
				if (!value && !DirectionDepartChecked)
					DirectionDepartChecked = true;
			}
		}

		public bool DirectionDepartChecked
		{
			get { return _directionDepartChecked; }
			set
			{
				_directionDepartChecked = value;
				MasterChartSettings.DirectionDepartChecked = _directionDepartChecked;
				NotifyOfPropertyChange(() => DirectionDepartChecked);
				if (!value && !DirectionApproachChecked)
					DirectionApproachChecked = true;
			}
		}

		public bool VehicleCarChecked
		{
			get { return _vehicleCarChecked; }
			set
			{
				_vehicleCarChecked = value;
				MasterChartSettings.VehicleCarChecked = _vehicleCarChecked;
				NotifyOfPropertyChange(() => VehicleCarChecked);
				// Unchecking the last vehicle type checks the next one in the cycle car, truck,
				// motorcycle, car. Example: with only car on, unchecking car turns truck on.
				if (!value && !VehicleTruckChecked && !VehicleMotorcycleChecked)
					VehicleTruckChecked = true;
			}
		}

		public bool VehicleTruckChecked
		{
			get { return _vehicleTruckChecked; }
			set
			{
				_vehicleTruckChecked = value;
				MasterChartSettings.VehicleTruckChecked = _vehicleTruckChecked;
				NotifyOfPropertyChange(() => VehicleTruckChecked);
				if (!value && !VehicleCarChecked && !VehicleMotorcycleChecked)
					VehicleMotorcycleChecked = true;
			}
		}

		public bool VehicleMotorcycleChecked
		{
			get { return _vehicleMotorcycleChecked; }
			set
			{
				_vehicleMotorcycleChecked = value;
				MasterChartSettings.VehicleMotorcycleChecked = _vehicleMotorcycleChecked;
				NotifyOfPropertyChange(() => VehicleMotorcycleChecked);
				if (!value && !VehicleCarChecked && !VehicleTruckChecked)
					VehicleCarChecked = true;
			}
		}
	}
}
