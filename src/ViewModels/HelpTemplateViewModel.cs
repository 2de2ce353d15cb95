/*
 * Supplies the title and body text of a help modal, chosen by the HelpType passed to the
 * constructor. The constructor switches on that value once and assigns TitleArea and ContentArea.
 * Their setters raise change notifications so that a bound view shows the new text. Chart-setting
 * topics end with an "Applies to" list of the affected charts, while export topics are a single
 * sentence.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using IxleDex.Utilities.Modals;

namespace IxleDex.ViewModels
{
    /// <summary>
    /// Makes the class available through MEF as an export of its own type.
    /// </summary>
    [Export(typeof(HelpTemplateViewModel))]
    public class HelpTemplateViewModel : Screen
    {
        /// <summary>
        /// Keeps the constructor's argument for the life of the instance.
        /// </summary>
        private HelpType _currentModalType;
        private Screen _modalContent;
        /// <summary>
        /// Public getter with a private setter, so only this class can replace it. The setter
        /// raises a change notification.
        /// </summary>
        public Screen ModalContent
        {
            get { return _modalContent; }
            private set
            {
                _modalContent = value;
                NotifyOfPropertyChange(() => ModalContent);
            }
        }

        public HelpTemplateViewModel(HelpType modalType)
        {
            _currentModalType = modalType;

            // Topics without a matching case leave TitleArea and ContentArea null.
            switch (_currentModalType)
            {
                case HelpType.ChartSettingsGeneralSpeedRange:
                    TitleArea = "Speed Range";
                    // Chart-setting bodies follow one layout: the description, a blank line,
                    // "Applies to:", then one "- " line per chart, joined by \n with no trailing
                    // newline.
                    string strHelpChartSettingsGeneralSpeedRange = "Allows limiting the data included in the chart to the selected low and high speed range.";
                    strHelpChartSettingsGeneralSpeedRange += "\n\nApplies to:\n";
                    strHelpChartSettingsGeneralSpeedRange += "- All Charts";
                    ContentArea = strHelpChartSettingsGeneralSpeedRange;
                    break;
                case HelpType.ChartSettingsGeneralVehicleTypes:
                    TitleArea = "Vehicle Types";
                    string strHelpChartSettingsGeneralVehicleTypes = "Allows limiting the data included in the chart to the selected vehicle classifications.";
                    strHelpChartSettingsGeneralVehicleTypes += "\n\nApplies to:\n";
                    strHelpChartSettingsGeneralVehicleTypes += "- All Charts";
                    ContentArea = strHelpChartSettingsGeneralVehicleTypes;
                    break;
                case HelpType.ChartSettingsGeneralDirection:
                    TitleArea = "Direction";
                    string strHelpChartSettingsGeneralDirection = "Allows limiting the data included in the chart to traffic direction in relation to the position of the Lantenia collector.";
                    strHelpChartSettingsGeneralDirection += "\n\nApplies to:\n";
                    strHelpChartSettingsGeneralDirection += "- All Charts";
                    ContentArea = strHelpChartSettingsGeneralDirection;
                    break;
                // Shares the title "Date Range" with ExportRawDateRange; only the body tells the
                // chart and export topics apart.
                case HelpType.ChartSettingsDateTimeDateRange:
                    TitleArea = "Date Range";
                    string strHelpChartSettingsDateTimeDateRange = "Allows limiting the data included in the chart to the selected starting and ending date range.";
                    strHelpChartSettingsDateTimeDateRange += "\n\nApplies to:\n";
                    strHelpChartSettingsDateTimeDateRange += "- All Charts";
                    ContentArea = strHelpChartSettingsDateTimeDateRange;
                    break;
                case HelpType.ChartSettingsDateTimeTimeGroup:
                    TitleArea = "Time Group";
                    // Time Group lists two charts, so the body ends with "Applies to:\n- Vehicle
                    // Count By Time\n- Average Speed By Time".
                    string strHelpChartSettingsDateTimeTimeGroup = "For charts with a Date/Time horizontal axis, each data point presented in the charts is the calculated value of all traffic records within a time group interval. For example, a time group interval of 15 minutes will calculate the value for each data point using all traffic records collected within the given 15 minute interval.";
                    strHelpChartSettingsDateTimeTimeGroup += "\n\nApplies to:\n";
                    strHelpChartSettingsDateTimeTimeGroup += "- Vehicle Count By Time\n";
                    strHelpChartSettingsDateTimeTimeGroup += "- Average Speed By Time";
                    ContentArea = strHelpChartSettingsDateTimeTimeGroup;
                    break;
                case HelpType.ChartSettingsAnnotationsPercentile:
                    TitleArea = "Percentile";
                    string strHelpChartSettingsAnnotationsPercentile = "Allows adjustment of the percentile chart annotation. The selected percentile is calculated via a frequency distribution table.";
                    strHelpChartSettingsAnnotationsPercentile += "\n\nApplies to:\n";
                    strHelpChartSettingsAnnotationsPercentile += "- Percentile By Speed";
                    ContentArea = strHelpChartSettingsAnnotationsPercentile;
                    break;
                case HelpType.ChartSettingsAnnotationsSpeedLimit:
                    TitleArea = "Speed Limit";
                    // Speed Limit applies to three charts. Every bullet but the last ends in \n.
                    string strHelpChartSettingsAnnotationsSpeedLimit = "Allows adjustment of the speed limit chart annotation.";
                    strHelpChartSettingsAnnotationsSpeedLimit += "\n\nApplies to:\n";
                    strHelpChartSettingsAnnotationsSpeedLimit += "- Vehicle Count By Speed\n";
                    strHelpChartSettingsAnnotationsSpeedLimit += "- Average Speed By Time\n";
                    strHelpChartSettingsAnnotationsSpeedLimit += "- Percentile By Speed";
                    ContentArea = strHelpChartSettingsAnnotationsSpeedLimit;
                    break;
                // Export topics have no "Applies to" section, only the description sentence.
                case HelpType.ExportRawDateRange:
                    TitleArea = "Date Range";
                    string strHelpExportRawDateRange = "Allows limiting the data that will be exported to the selected starting and ending date range.";
                    ContentArea = strHelpExportRawDateRange;
                    break;
                case HelpType.ExportRawVehicleTypes:
                    TitleArea = "Vehicle Types";
                    string strHelpExportRawVehicleTypes = "Allows limiting the data that will be exported to the selected vehicle classifications.";
                    ContentArea = strHelpExportRawVehicleTypes;
                    break;
                // Shares the title "Direction" with the chart-settings direction topic; only the
                // body differs.
                case HelpType.ExportRawDirection:
                    TitleArea = "Direction";
                    string strHelpExportRawDirection = "Allows limiting the data that will be exported to the selected traffic direction in relation to the position of the Lantenia collector.";
                    ContentArea = strHelpExportRawDirection;
                    break;
            }
        }

        //
        // Properties
        // ------------------------------------------
        private string _titleArea;
        /// <summary>
        /// The public setter lets callers replace the title after construction, and the
        /// notification updates bound views.
        /// </summary>
        public string TitleArea
        {
            get { return _titleArea; }
            set
            {
                _titleArea = value;
                NotifyOfPropertyChange(() => TitleArea);
            }
        }

        private string _contentArea;
        /// <summary>
        /// Like TitleArea, it can be replaced after construction and notifies bound views.
        /// </summary>
        public string ContentArea
        {
            get { return _contentArea; }
            set
            {
                _contentArea = value;
                NotifyOfPropertyChange(() => ContentArea);
            }
        }
    }
}
