/*
 * Holds one shared Caliburn.Micro event aggregator and the message values published through it,
 * such as the DatabaseError message that DatabaseError.CheckForErrors sends on the UI thread. It
 * also keeps a queue of actions to run after a process finishes. Callers queue actions with
 * AddEventForProcessFinish, and a later RunEventsForProcessFinish call empties the queue and runs
 * them.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace IxleDex.Utilities
{
    public static class Events
    {
        /// <summary>
        /// A single static instance, so every subscriber and publisher shares the same aggregator;
        /// replacing it would detach everyone already subscribed.
        /// </summary>
        public static IEventAggregator Manager = new EventAggregator();

        /// <summary>
        /// Subscribers receive these as plain enum values and branch on them, so renaming or
        /// removing a member affects every handler that compares against it.
        /// </summary>
        public enum Messages
        {
            // Projects
            SaveProjectBegin,
            SaveProjectFinished,
            ProjectIsActivating,
            ProjectHasActivated,
            ProjectWasDeleted,
            ChartDataIsUpdatingSlow,
            ChartDataIsUpdatingFast,
            ChartDataHasUpdated,

            // Modals
            OpenModalAddNewProject,
            OpenModalCreateNewProject,
            OpenModalEditProject,
            OpenModalExport,
            OpenModalExportRawTraffic,
            OpenModalChartSettings,
            OpenModalAddTrafficData,
            OpenModalAddTrafficDataIP,
            ClosePrimaryModal,
            CloseSecondaryModal,
            CloseMiniModal,
            ChartSettingsShowGeneralSettings,
            ChartSettingsShowDateSettings,
            ChartSettingsShowAnnotationSettings,

            // Help
            OpenHelpModalChartSettingsGeneralSpeedRange,
            OpenHelpModalChartSettingsGeneralVehicleTypes,
            OpenHelpModalChartSettingsGeneralDirection,
            OpenHelpModalChartSettingsDateTimeDateRange,
            OpenHelpModalChartSettingsDateTimeTimeGroup,
            OpenHelpModalChartSettingsDateTimeZeroRecords,
            OpenHelpModalChartSettingsAnnotationsPercentile,
            OpenHelpModalChartSettingsAnnotationsSpeedLimit,
            OpenHelpModalExportRawDateRange,
            OpenHelpModalExportRawVehicleTypes,
            OpenHelpModalExportRawDirection,
            CloseHelpModal,

            // Cautions
            CautionImportedRecordsPrimary,
            CautionImportedRecordsSecondary,
            CautionDeleteProject,

            // Import
            ImportBegin,
            ImportFinished,
            ImportError,
            ImportRequestTimeZone,
            ImportedRecordsUpdated,
            ImportProjectArchiveError_NotExist,
            ImportProjectArchiveError_InvalidArchive,

            // Collector
            AddTrafficRemoteStart,
            AddTrafficRetrievingData,
            AddTrafficDeletingData,
            ClassifierImportFinished,
            ClassifierError_ConnectionTimedOut,
            ClassifierError_UnknownConnectionError,
            ClassifierError_UnknownResponseError,
            ClassifierError_InvalidResponse,
            ClassifierError_UnrecognizedProtocolVersion,
            ClassifierError_UnknownSendingError,
            ClassifierError_SizeNotReported,
            ClassifierError_NoDataReceived,
            ClassifierError_UnknownDataReceived,
            ClassifierError_SizeMismatch,
            ClassifierError_ClassifierDeleteError,

            // Export
            ExportProjectArchiveWithRecordsStart,
            ExportProjectArchiveComplete,
            ExportProjectArchiveError,
            ExportRawTrafficDataStart,
            ExportRawTrafficDataFinished,
            ExportChartImageFinished,
            ExportError,

            // Application
            WTAUpdateAvailable,
            DatabaseError
        }

        /// <summary>
        /// Locking the list itself is what keeps adding and draining consistent across threads.
        /// </summary>
        private static readonly List<Action> EventsForProcessFinish = new List<Action>();

        /// <summary>
        /// Duplicates are not filtered, so the same action added twice runs twice.
        /// </summary>
        public static void AddEventForProcessFinish(Action action)
        {
            lock (EventsForProcessFinish)
            {
                EventsForProcessFinish.Add(action);
            }
        }

        // Called once a process (start, save, activation, archive import) has finished
        public static void RunEventsForProcessFinish()
        {
            List<Action> actions;
            lock (EventsForProcessFinish)
            {
                // The list is copied and cleared under the lock and then run outside it, so an
                // action can queue another without deadlocking; that new action waits for the next
                // call.
                actions = new List<Action>(EventsForProcessFinish);
                EventsForProcessFinish.Clear();
            }
            foreach (Action action in actions)
            {
                // If an action throws, the rest of this batch is lost, because the list was
                // already cleared.
                action();
            }
        }
    }
}
