/*
 * Backs a chart view. It exposes legend strings computed from the shared ActiveProject and its
 * ChartSettings, a watermark line, and a PNG export of the rendered view. Legend getters read
 * project state on every call and fall back to "N/A" or "0" when no project is active or no
 * records are present. ExportImage asks for a file path and renders the attached view into a
 * bitmap while HideElementsForExport is true. It then writes the PNG and reports success or
 * failure by publishing messages through Manager, with which the constructor registers this
 * instance.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Microsoft.Win32;
using static IxleDex.Model.Project;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
    /// <summary>
    /// A Caliburn.Micro Screen, so GetView in ExportImage returns the view attached to this
    /// instance.
    /// </summary>
    public class ChartScreen : Screen
    {
        //
        // Enums
        //
        public enum ChartType { VehicleCountBySpeed, VehicleCountByTime, AverageSpeedByTime, PercentileBySpeed }

        /// <summary>
        /// A public field with no initializer here, so it starts as VehicleCountBySpeed, the first
        /// enum member.
        /// </summary>
        public ChartType chartType;

        public ChartScreen()
        {
            // Registers this instance with Manager, the same object that ExportImage publishes its
            // result messages through.
            Manager.Subscribe(this);

            HideElementsForExport = false;
            // The watermark text is computed on each read, so this notification makes bindings
            // read it again.
            NotifyOfPropertyChange(() => ImageWatermarkText);
        }

        private bool _hideElementsForExport;
        /// <summary>
        /// ExportImage sets this to true only around rendering, so a view can bind to it to change
        /// what the captured image shows. It is virtual, so subclasses can override it.
        /// </summary>
        public virtual bool HideElementsForExport
        {
            get { return _hideElementsForExport; }
            set
            {
                _hideElementsForExport = value;
                NotifyOfPropertyChange(() => HideElementsForExport);
            }
        }

        /// <summary>
        /// Appended as the unit to the speed legend, for example "5 - 60 MPH".
        /// </summary>
        private string _projectMeasurement = "MPH"; // default to MPH
        public string ProjectMeasurement
        {
            get { return _projectMeasurement; }
            set
            {
                _projectMeasurement = value;
                NotifyOfPropertyChange(() => ProjectMeasurement);
            }
        }

        public string ImageWatermarkText
        {
            get
            {
                return String.Format("Chart created with IxleDex {0}", Defines.AppVersion);
            }
        }

        //
        // Legend
        //
        public string LegendStartDate
        {
            get
            {
                // Shows "N/A" when there is no project or when the start date still equals
                // Date.MaxSafeValue.
                if (ActiveProject == null || ActiveProject.RecordsStartDate == Date.MaxSafeValue)
                {
                    return "N/A";
                }

                // With a date limit, the legend shows the chart's active range instead of the full
                // record range. Both use the yyyy-MM-dd format.
                if (ActiveProject.ChartSettings.IsDateLimited)
                {
                    return ActiveProject.ChartSettings.ActiveStartDate.ToString("yyyy-MM-dd");
                }
                
                return ActiveProject.RecordsStartDate.ToString("yyyy-MM-dd");
            }
        }

        public string LegendEndDate
        {
            get
            {
                // Mirrors LegendStartDate, but checks the end date against Date.MinSafeValue.
                if (ActiveProject == null || ActiveProject.RecordsEndDate == Date.MinSafeValue)
                {
                    return "N/A";
                }

                if (ActiveProject.ChartSettings.IsDateLimited)
                {
                    return ActiveProject.ChartSettings.ActiveEndDate.ToString("yyyy-MM-dd");
                }
                
                return ActiveProject.RecordsEndDate.ToString("yyyy-MM-dd");
            }
        }

        public string LegendNumberOfRecords
        {
            get
            {
                if (ActiveProject == null)
                {
                    return "0";
                }

                // IsLimited selects the limited count. The "n0" format adds group separators and
                // no decimals, so 12345 becomes "12,345" under an en-US culture.
                if (ActiveProject.ChartSettings.IsLimited)
                {
                    return ActiveProject.NumberOfRecordsLimited.ToString("n0");
                }
                
                return ActiveProject.NumberOfRecordsAll.ToString("n0");
            }
        }

        public string LegendSpeeds
        {
            get
            {
                // No project and zero records both give "N/A" before any speed value is read.
                if (ActiveProject == null || ActiveProject.NumberOfRecordsAll == 0)
                {
                    return "N/A";
                }

                if (ActiveProject.ChartSettings.IsSpeedLimited)
                {
                    // Same three-part format as below but with the chart's active bounds. For
                    // example, ActiveMinSpeed 20, ActiveMaxSpeed 45 and MPH give "20 - 45 MPH".
                    return String.Format("{0} - {1} {2}", new object[] {
                        ActiveProject.ChartSettings.ActiveMinSpeed, ActiveProject.ChartSettings.ActiveMaxSpeed, ProjectMeasurement });
                }
                
                return String.Format("{0} - {1} {2}", new object[] {
                    ActiveProject.RecordsMinSpeed, ActiveProject.RecordsMaxSpeed, ProjectMeasurement });
            }
        }

        public string LegendVehicles
        {
            get
            {
                // Checks run car first, then truck, then fall back to motorcycle, so each
                // combination of the three flags maps to exactly one label.
                if (ActiveProject == null || ActiveProject.NumberOfRecordsAll == 0)
                {
                    return "N/A";
                }

                // If Car type
                if (ActiveProject.ChartSettings.IncludeVehicleCar)
                {
                    // Truck Type also A Go
                    if (ActiveProject.ChartSettings.IncludeVehicleTruck && ActiveProject.ChartSettings.IncludeVehicleMotorcycle)
                    {
                        return "All Types";
                    }

                    // Or Is Only Truck Type
                    if (ActiveProject.ChartSettings.IncludeVehicleTruck)
                    {
                        return "Cars & Trucks";
                    }

                    // OR Is Only Motorcycle Type
                    if (ActiveProject.ChartSettings.IncludeVehicleMotorcycle)
                    {
                        return "Cars & Motorcycles";
                    }

                    // OR Is Only Car Type
                    return "Cars Only";
                }

                // If Truck Type
                if (ActiveProject.ChartSettings.IncludeVehicleTruck)
                {
                    // Motorcycle Type Only Also A Go
                    if (ActiveProject.ChartSettings.IncludeVehicleMotorcycle)
                    {
                        return "Trucks & Motorcycles";
                    }

                    // ELSE Is Only Truck Type
                    return "Trucks Only";
                }

                // ELSE Is Only Motorcycle Type

                return "Motorcycles Only";
            }
        }

        public string LegendDirections
        {
            get
            {
                if (ActiveProject == null || ActiveProject.NumberOfRecordsAll == 0)
                {
                    return "N/A";
                }

                // Any state without approach included falls through to "Depart" without reading
                // IncludeDirectionDepart.
                if (ActiveProject.ChartSettings.IncludeDirectionApproach)
                {
                    if (ActiveProject.ChartSettings.IncludeDirectionDepart)
                    {
                        return "Approach & Depart";
                    }

                    return "Approach";
                }

                return "Depart";
            }
        }


        public void ExportImage()
        {

            // Starts in the last folder used and forces a .png extension. OverwritePrompt asks
            // before an existing file is replaced.
            var saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = FileUtils.LastDirectory,
                AddExtension = true,
                DefaultExt = "png",
                Filter = "PNG Image File (*.png)|*.png",
                CheckPathExists = true,
                OverwritePrompt = true,
                Title = "Export Chart Image"
            };

            // ShowDialog returns a bool?, so comparing to true treats both cancel (false) and null
            // as no export.
            if (saveFileDialog.ShowDialog() == true)
            {
                // Remembered so that the next file dialog opens in the same folder.
                FileUtils.LastDirectory = Path.GetDirectoryName(saveFileDialog.FileName);

                var pngEncoder = new PngBitmapEncoder();

                // Needs an attached view. The cast to FrameworkElement gives access to ActualWidth
                // and ActualHeight, which size the bitmap.
                var me = (FrameworkElement)this.GetView();

                try
                {
                    // The size is the laid-out size truncated to whole pixels at 96 DPI. For
                    // example, 800.6 by 450.2 gives an 800 by 450 bitmap of premultiplied BGRA
                    // pixels.
                    RenderTargetBitmap bmpCopied = new RenderTargetBitmap((int)me.ActualWidth, (int)me.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);

                    // The flag is raised for the Render call only and cleared right after, so the
                    // live view returns to its normal state.
                    HideElementsForExport = true;
                    bmpCopied.Render(me);
                    HideElementsForExport = false;

                    BitmapFrame outputFrame = BitmapFrame.Create(bmpCopied);
                    pngEncoder.Frames.Add(outputFrame);

                    // FileMode.Create replaces any existing file, which the dialog has already
                    // confirmed.
                    using (var fs = File.Open(saveFileDialog.FileName, FileMode.Create))
                    {
                        pngEncoder.Save(fs);
                    }
                    
                }
                catch (Exception ex)
                {
                    // A failure in rendering, encoding or writing is logged, the mini modal is
                    // closed and an error message is published. Returning here skips the finished
                    // message.
                    Log.Error("Error Exporting Chart Image: \n{0}", ex);
                    Manager.PublishOnUIThread(Messages.CloseMiniModal);
                    Manager.PublishOnUIThread(Messages.ExportError);
                    return;
                }
                
                // Reached only when the file was written without an exception.
                Manager.PublishOnUIThread(Messages.ExportChartImageFinished);
            }
        }
    }
}
