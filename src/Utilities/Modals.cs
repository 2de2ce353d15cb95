/*
 * Enums naming the kinds of primary modal, the modal levels and the help topics. MainViewModel
 * finds a HelpType by parsing the part of an OpenHelpModal message name after that prefix, so each
 * help topic needs a matching message name.
 */
namespace IxleDex.Utilities.Modals
{
    public enum Type
    {
        EditProject,
        AddNewProject,
        CreateNewProject,
        Export,
        ExportRawTraffic,
        AddTrafficData,
        ChartSettings
    }

    public enum Level
    {
        Primary,
        Secondary
    }

    public enum HelpType
    {
        ChartSettingsGeneralSpeedRange,
        ChartSettingsGeneralVehicleTypes,
        ChartSettingsGeneralDirection,
        ChartSettingsDateTimeDateRange,
        ChartSettingsDateTimeTimeGroup,
        ChartSettingsAnnotationsPercentile,
        ChartSettingsAnnotationsSpeedLimit,
        ExportRawDateRange,
        ExportRawVehicleTypes,
        ExportRawDirection
    }
}
