/*
 * Holds the choices for a raw traffic export: a date range on a slider measured in seconds, the
 * directions and the vehicle types. The constructor reads ActiveProject, which must be set, to
 * bound the slider from the start of the first record day to the end of the last, and starts with
 * everything selected. The date setters adjust thumbs that land on each other, and the checkbox
 * setters force another box on when the last one is cleared. ExportRawTraffic packs these choices
 * into nested tuples for ActiveProject.ExportRawTrafficData. The help and cancel actions only
 * publish messages through Manager.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using static IxleDex.Model.Project;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;
using IxleDex.Utilities.Modals;

namespace IxleDex.ViewModels
{
    /// <summary>
    /// Makes the class available through MEF as an export of its own type.
    /// </summary>
    [Export(typeof(ExportRawTrafficViewModel))]
    public class ExportRawTrafficViewModel : Screen
    {
        public ExportRawTrafficViewModel()
        {
            // Slider units are seconds: ticks divided by TimeSpan.TicksPerSecond (10,000,000),
            // kept as a double.
            DateSliderMinimum = Date.DateWithMinTimeForDay(ActiveProject.RecordsStartDate).Ticks / (double)TimeSpan.TicksPerSecond;
            DateSliderMaximum = Date.DateWithMaxTimeForDay(ActiveProject.RecordsEndDate).Ticks / (double)TimeSpan.TicksPerSecond;

            // Start is assigned first; with End still 0, the +1 check fails and Start is stored as
            // given. End then passes through its setter and is stored as Maximum - 1.
            DateSliderSelectionStart = DateSliderMinimum;
            DateSliderSelectionEnd = DateSliderMaximum;

            // Both directions and all three vehicle types start checked.
            DirectionApproachChecked = true;
            DirectionDepartChecked = true;

            VehicleCarChecked = true;
            VehicleTruckChecked = true;
            VehicleMotorcycleChecked = true;
        }

        public void ShowHelp(string Name)
        {
            // Name identifies the help control that was clicked. Unknown names publish nothing.
            switch (Name)
            {
                case "HelpDateRange":
                    Manager.PublishOnUIThread(Messages.OpenHelpModalExportRawDateRange);
                    break;
                case "HelpVehicleTypes":
                    Manager.PublishOnUIThread(Messages.OpenHelpModalExportRawVehicleTypes);
                    break;
                case "HelpDirection":
                    Manager.PublishOnUIThread(Messages.OpenHelpModalExportRawDirection);
                    break;
            }
        }

        public void HideHelp()
        {
            Manager.PublishOnUIThread(Messages.CloseHelpModal);
        }

        //
        // General
        //
        public string ProjectTitle
        {
            // Read straight from ActiveProject with no change notification.
            get { return ActiveProject.Title; }
        }

        //
        // Date Settings
        //
        private double _dateSliderMinimum;
        public double DateSliderMinimum
        {
            get { return _dateSliderMinimum; }
            // Set only in the constructor within this class. The private setter keeps the bound
            // fixed for callers.
            private set
            {
                _dateSliderMinimum = value;
                NotifyOfPropertyChange(() => DateSliderMinimum);
            }
        }

        private double _dateSliderMaximum;
        public double DateSliderMaximum
        {
            get { return _dateSliderMaximum; }
            private set
            {
                _dateSliderMaximum = value;
                NotifyOfPropertyChange(() => DateSliderMaximum);
            }
        }

        private double _dateSliderSelectionStart;
        public double DateSliderSelectionStart
        {
            get { return _dateSliderSelectionStart; }
            set
            {
                // Logs the incoming value as a date, turning seconds back into ticks with the end
                // date's Kind.
                Log.Info((new DateTime((long)(value * TimeSpan.TicksPerSecond), ActiveProject.RecordsEndDate.Kind)).ToString("yyyy-MM-dd"));
                // End is stored one second below its thumb value, so value == End + 1 means Start
                // landed on the end thumb. Start is then pulled back 86399 seconds, one day less
                // one second. For example, End 1,000,000 gives Start 913,601.
                if (value == DateSliderSelectionEnd + 1)
                {
                    _dateSliderSelectionStart = DateSliderSelectionEnd - 86399;
                }
                else
                {
                    _dateSliderSelectionStart = value;
                }
                Log.Info((new DateTime((long)(_dateSliderSelectionStart * TimeSpan.TicksPerSecond), ActiveProject.RecordsEndDate.Kind)).ToString("yyyy-MM-dd"));
                // Also refreshes the date text and CanMaximizeDateSlider, which both depend on
                // this value.
                NotifyOfPropertyChange(() => DateSliderSelectionStart);
                NotifyOfPropertyChange(() => DateSliderSelectionStartAsDateString);
                NotifyOfPropertyChange(() => CanMaximizeDateSlider);
            }
        }

        public string DateSliderSelectionStartAsDateString
        {
            get
            {
                // Seconds times TicksPerSecond, truncated to long, rebuild the DateTime. Its Kind
                // is copied from RecordsStartDate.
                return (new DateTime((long)(DateSliderSelectionStart * TimeSpan.TicksPerSecond), ActiveProject.RecordsStartDate.Kind)).ToString("yyyy-MM-dd");
            }
        }

        private double _dateSliderSelectionEnd;
        public double DateSliderSelectionEnd
        {
            get { return _dateSliderSelectionEnd; }
            set
            {
                // When End is dropped onto Start, End is pushed 86399 seconds past it, so the
                // range covers one day less one second.
                if (value == DateSliderSelectionStart)
                {
                    _dateSliderSelectionEnd = DateSliderSelectionStart + 86399;
                }
                else
                {
                    // Otherwise one second is subtracted; for example, 500,000 is stored as
                    // 499,999. CanMaximizeDateSlider relies on this offset.
                    _dateSliderSelectionEnd = value - 1;
                }

                NotifyOfPropertyChange(() => DateSliderSelectionEnd);
                NotifyOfPropertyChange(() => DateSliderSelectionEndAsDateString);
                NotifyOfPropertyChange(() => CanMaximizeDateSlider);
            }
        }

        public string DateSliderSelectionEndAsDateString
        {
            get
            {
                // Same conversion as the start string, but with the end date's Kind.
                return (new DateTime((long)(DateSliderSelectionEnd * TimeSpan.TicksPerSecond), ActiveProject.RecordsEndDate.Kind)).ToString("yyyy-MM-dd");
            }
        }

        public bool CanMaximizeDateSlider
        {
            get
            {
                // Because End is stored as its thumb value minus one, the full range means End ==
                // Maximum - 1. By the Caliburn.Micro Can naming convention, this also enables
                // MaximizeDateSlider. ExportRawTraffic uses it to mark the export as limited.
                if (DateSliderSelectionStart > DateSliderMinimum || DateSliderSelectionEnd < DateSliderMaximum - 1)
                {
                    return true;
                }

                return false;
            }
        }

        public void MaximizeDateSlider()
        {
            // Start is reset first; End then goes through its setter and becomes Maximum - 1.
            DateSliderSelectionStart = DateSliderMinimum;
            DateSliderSelectionEnd = DateSliderMaximum;
        }



        //
        // Direction
        //
        private bool _directionApproachChecked;
        public bool DirectionApproachChecked
        {
            get { return _directionApproachChecked; }
            set
            {
                _directionApproachChecked = value;
                NotifyOfPropertyChange(() => DirectionApproachChecked);

                // If user unchecks Approach and Depart is not checked, then force it checked
                if (!value && !DirectionDepartChecked)
                {
                    // Forcing the other box on keeps at least one direction checked. The nested
                    // setter receives true, so the recursion stops there.
                    DirectionDepartChecked = true;
                }
            }
        }

        private bool _directionDepartChecked;
        public bool DirectionDepartChecked
        {
            get { return _directionDepartChecked; }
            set
            {
                _directionDepartChecked = value;
                NotifyOfPropertyChange(() => DirectionDepartChecked);

                // If user unchecks Depart and Approach is not checked, then force it checked
                if (!value && !DirectionApproachChecked)
                {
                    DirectionApproachChecked = true;
                }
            }
        }

        //
        // Vehicle Types
        //
        private bool _vehicleCarChecked;
        public bool VehicleCarChecked
        {
            get { return _vehicleCarChecked; }
            set
            {
                _vehicleCarChecked = value;
                NotifyOfPropertyChange(() => VehicleCarChecked);

                // If user unchecks Car and the other two are not checked, then force Truck checked
                if (!value && !VehicleTruckChecked && !VehicleMotorcycleChecked)
                {
                    // Clearing the last box turns on the next one in the cycle car, truck,
                    // motorcycle, car, so at least one vehicle type stays checked.
                    VehicleTruckChecked = true;
                }
            }
        }

        private bool _vehicleTruckChecked;
        public bool VehicleTruckChecked
        {
            get { return _vehicleTruckChecked; }
            set
            {
                _vehicleTruckChecked = value;
                NotifyOfPropertyChange(() => VehicleTruckChecked);

                // If user unchecks Truck and the other two are not checked, then force Motorcycle checked
                if (!value && !VehicleCarChecked && !VehicleMotorcycleChecked)
                {
                    // The second link of that cycle: clearing Truck as the last box turns
                    // Motorcycle on.
                    VehicleMotorcycleChecked = true;
                }
            }
        }

        private bool _vehicleMotorcycleChecked;
        public bool VehicleMotorcycleChecked
        {
            get { return _vehicleMotorcycleChecked; }
            set
            {
                _vehicleMotorcycleChecked = value;
                NotifyOfPropertyChange(() => VehicleMotorcycleChecked);

                // If user unchecks Motorcycle and the other two are not checked, then force Car checked
                if (!value && !VehicleCarChecked && !VehicleTruckChecked)
                {
                    VehicleCarChecked = true;
                }
            }
        }

        //
        // Functions
        //

        public void ExportRawTraffic()
        {
            // Build limit structure to pass to the export function
            bool settingsLimited = false;
            // Turns the stored seconds back into DateTime values with the record dates' Kind. End
            // keeps the one-second offset from its setter.
            DateTime startDate = new DateTime((long)(DateSliderSelectionStart * TimeSpan.TicksPerSecond), ActiveProject.RecordsStartDate.Kind);
            DateTime endDate = new DateTime((long)(DateSliderSelectionEnd * TimeSpan.TicksPerSecond), ActiveProject.RecordsEndDate.Kind);
            // settingsLimited is true only when the selection is narrower than the full slider
            // range.
            if (CanMaximizeDateSlider)
            {
                settingsLimited = true;
            }

            // The limit shape is (limited, start, end), (car, truck, motorcycle), (approach,
            // depart), in that fixed order.
            var limit = Tuple.Create(
                Tuple.Create(settingsLimited, startDate, endDate),
                Tuple.Create(VehicleCarChecked, VehicleTruckChecked, VehicleMotorcycleChecked),
                Tuple.Create(DirectionApproachChecked, DirectionDepartChecked)
                );

            // Hands the export to the active project; this class does no file work itself.
            ActiveProject.ExportRawTrafficData(limit, false);
        }

        public void Cancel()
        {
            // Publishes the message that opens the export modal.
            Manager.PublishOnUIThread(Messages.OpenModalExport);
        }
    }
}
