/*
 * Edits the date range and time grouping kept by a parent ChartSettingsViewModel, which it
 * receives in the constructor and writes into at once. The constructor copies the parent's slider
 * bounds, selection and active time group into its own properties. After that, each selection or
 * time-group setter pushes its new value back, so the parent's CanSaveSettings stays current.
 * Slider values are seconds counted from DateTime's zero point, that is ticks divided by
 * TicksPerSecond. The end selection is held here one second lower than in the parent. Both
 * selection setters move a thumb about a day away when the two thumbs meet.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
    [ Export(typeof(ChartSettingsDateViewModel)) ]
    public class ChartSettingsDateViewModel : Screen
    {
        /// <summary>
        /// Parent screen that owns the values that get saved.
        /// </summary>
        private ChartSettingsViewModel MasterChartSettings;

        private bool _timeGroup5MinutesIsActive;
        private bool _timeGroup15MinutesIsActive;
        private bool _timeGroup30MinutesIsActive;
        private bool _timeGroup60MinutesIsActive;
        private double _dateSliderMinimum;
        private double _dateSliderMaximum;
        private double _dateSliderSelectionStart;
        private double _dateSliderSelectionEnd;

        public ChartSettingsDateViewModel(ChartSettingsViewModel masterChartSettings)
        {
            MasterChartSettings = masterChartSettings;

            // Start is set before end. The start setter therefore checks against an end field
            // still at 0, and the end setter checks against the start already in place.
            DateSliderMinimum = MasterChartSettings.DateSliderMinimum;
            DateSliderMaximum = MasterChartSettings.DateSliderMaximum;
            DateSliderSelectionStart = MasterChartSettings.DateSliderSelectionStart;
            DateSliderSelectionEnd = MasterChartSettings.DateSliderSelectionEnd;

            // A group matched by no case leaves all four flags false. Setting a flag here writes
            // the same group back to the parent, leaving its value unchanged.
            switch (MasterChartSettings.ActiveTimeGroup)
            {
                case ChartSettingsClass.TimeGroup.Minutes5:
                    TimeGroup5MinutesIsActive = true;
                    break;
                case ChartSettingsClass.TimeGroup.Minutes15:
                    TimeGroup15MinutesIsActive = true;
                    break;
                case ChartSettingsClass.TimeGroup.Minutes30:
                    TimeGroup30MinutesIsActive = true;
                    break;
                case ChartSettingsClass.TimeGroup.Minutes60:
                    TimeGroup60MinutesIsActive = true;
                    break;
            }
        }

        public void ShowGeneralSettings()
        {
            Events.Manager.PublishOnUIThread(Messages.ChartSettingsShowGeneralSettings);
        }

        public void ShowAnnotationSettings()
        {
            Events.Manager.PublishOnUIThread(Messages.ChartSettingsShowAnnotationSettings);
        }

        /// <summary>
        /// Maps a help key to its help-modal message. An unrecognised key publishes nothing.
        /// </summary>
        public void ShowHelp(string Name)
        {
            if (Name == "HelpDateRange")
            {
                Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsDateTimeDateRange);
            }
            else if (Name == "HelpTimeGroup")
            {
                Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsDateTimeTimeGroup);
            }
            else if (Name == "HelpZeroRecords")
            {
                Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsDateTimeZeroRecords);
            }
        }

        public void HideHelp()
        {
            Events.Manager.PublishOnUIThread(Messages.CloseHelpModal);
        }

        public bool TimeGroup5MinutesIsActive
        {
            get { return _timeGroup5MinutesIsActive; }
            set
            {
                _timeGroup5MinutesIsActive = value;
                NotifyOfPropertyChange(() => TimeGroup5MinutesIsActive);
                // Only true is pushed to the parent, and no setter clears the other flags. The
                // parent therefore ends up with whichever group was last set to true, and clearing
                // a flag changes nothing there.
                if (value == true)
                {
                    MasterChartSettings.ActiveTimeGroup = ChartSettingsClass.TimeGroup.Minutes5;
                }
            }
        }

        public bool TimeGroup15MinutesIsActive
        {
            get { return _timeGroup15MinutesIsActive; }
            set
            {
                _timeGroup15MinutesIsActive = value;
                NotifyOfPropertyChange(() => TimeGroup15MinutesIsActive);
                if (value == true)
                {
                    MasterChartSettings.ActiveTimeGroup = ChartSettingsClass.TimeGroup.Minutes15;
                }
            }
        }

        public bool TimeGroup30MinutesIsActive
        {
            get { return _timeGroup30MinutesIsActive; }
            set
            {
                _timeGroup30MinutesIsActive = value;
                NotifyOfPropertyChange(() => TimeGroup30MinutesIsActive);
                if (value == true)
                {
                    MasterChartSettings.ActiveTimeGroup = ChartSettingsClass.TimeGroup.Minutes30;
                }
            }
        }

        public bool TimeGroup60MinutesIsActive
        {
            get { return _timeGroup60MinutesIsActive; }
            set
            {
                _timeGroup60MinutesIsActive = value;
                NotifyOfPropertyChange(() => TimeGroup60MinutesIsActive);
                if (value == true)
                {
                    MasterChartSettings.ActiveTimeGroup = ChartSettingsClass.TimeGroup.Minutes60;
                }
            }
        }

        public double DateSliderMinimum
        {
            get { return _dateSliderMinimum; }
            private set
            {
                _dateSliderMinimum = value;
                NotifyOfPropertyChange(() => DateSliderMinimum);
            }
        }

        public double DateSliderMaximum
        {
            get { return _dateSliderMaximum; }
            private set
            {
                _dateSliderMaximum = value;
                NotifyOfPropertyChange(() => DateSliderMaximum);
            }
        }

        public double DateSliderSelectionStart
        {
            get { return _dateSliderSelectionStart; }
            set
            {
                // If the selections invert (which will be disallowed), move the start back to one day before the end
                if (value == DateSliderSelectionEnd + 1)
                {
                    // Reached when the start lands on the end thumb, which sits one second above
                    // the stored end. Example: parent end 90000 gives stored end 89999, and a
                    // start of 90000 becomes 89999 - 86399 = 3600, a full 86400-second day before
                    // the thumb.
                    _dateSliderSelectionStart = DateSliderSelectionEnd - 86399;
                }
                else
                {
                    _dateSliderSelectionStart = value;
                }


                // The parent gets the corrected start, not the raw slider value.
                MasterChartSettings.DateSliderSelectionStart = _dateSliderSelectionStart;

                NotifyOfPropertyChange(() => DateSliderSelectionStart);
                NotifyOfPropertyChange(() => DateSliderSelectionStartAsDateString);
                NotifyOfPropertyChange(() => CanMaximizeDateSlider);
            }
        }
        public string DateSliderSelectionStartAsDateString
        {
            get
            {
                // Multiplying by TicksPerSecond (10,000,000) turns seconds back into ticks. The
                // Kind comes from RecordsStartDate, and only the date part is shown.
                long reverseLongTime = (long)(DateSliderSelectionStart * TimeSpan.TicksPerSecond);
                return new DateTime(reverseLongTime, Project.ActiveProject.RecordsStartDate.Kind).ToString("yyyy-MM-dd");
            }
        }

        public double DateSliderSelectionEnd
        {
            get { return _dateSliderSelectionEnd; }
            set
            {
                // If the selections invert (which will be disallowed), move the end forward to one day after the start
                if (value == DateSliderSelectionStart)
                {
                    // The end thumb was dropped onto the start. Example: start 3600 gives a stored
                    // end of 89999 and a parent end of 90000.
                    _dateSliderSelectionEnd = DateSliderSelectionStart + 86399;

                    // Have to save this right here right now because the notifications will get things slightly out of sync if we wait for the update in the parent view model
                    MasterChartSettings.DateSliderSelectionEnd = _dateSliderSelectionEnd + 1;
                }
                else
                {
                    // The parent keeps the raw thumb value and this view model keeps one second
                    // less. This matches the parent's constructor, which adds a second to the
                    // saved end date, and SaveSettings, which removes it.
                    _dateSliderSelectionEnd = value - 1;
                    MasterChartSettings.DateSliderSelectionEnd = value;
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
                // Uses the stored end, one second below the thumb, so a thumb sitting exactly on
                // midnight shows the previous day.
                long reverseLongTime = (long)(DateSliderSelectionEnd * TimeSpan.TicksPerSecond);
                return new DateTime(reverseLongTime, Project.ActiveProject.RecordsEndDate.Kind).ToString("yyyy-MM-dd");
            }
        }

        public bool CanMaximizeDateSlider
        {
            get
            {
                // The stored end is compared with DateSliderMaximum - 1 because it lies one second
                // below the thumb. The result is true once either thumb is off its bound.
                if (DateSliderSelectionStart > DateSliderMinimum || DateSliderSelectionEnd < DateSliderMaximum - 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public void MaximizeDateSlider()
        {
            // Start goes first because the end setter compares against it. The stored end then
            // becomes DateSliderMaximum - 1, and the parent gets DateSliderMaximum.
            DateSliderSelectionStart = DateSliderMinimum;
            DateSliderSelectionEnd = DateSliderMaximum;
        }
    }
}
