using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;
using IxleDex.Utilities.Modals;
using Caliburn.Micro;
using System.ComponentModel.Composition;

namespace IxleDex.ViewModels
{
    /// <summary>
    /// Hosts one modal, picked by Type when constructed. Primary templates draw a shadow and
    /// background; Secondary ones draw neither.
    /// </summary>
    [Export(typeof(TemplateViewModel))]
    public class TemplateViewModel : Screen, IHandle<Messages>
    {
        /// <summary>
        /// Type of Modal ViewModel to display for user
        /// </summary>
        private Type _currentModalType;

        /// <summary>
        /// Type of Template to display, either primary or secondary
        /// </summary>
        private Level _templateType;

        /// <summary>
        /// Modal Content Property - Set by Constructor based on ModalType Enum
        /// </summary>
        private Screen _modalContent;
        public Screen ModalContent
        {
            get
            {
                return _modalContent;
            }
            private set
            {
                _modalContent = value;
                NotifyOfPropertyChange(() => ModalContent);
            }
        }

        /// <summary>
        /// Returns true if ZeroProjectsInfo should show
        /// </summary>
        private bool _showZeroProjectsInfo = false;
        public bool ShowZeroProjectsInfo
        {
            get
            {
                return _showZeroProjectsInfo;
            }
            private set
            {
                _showZeroProjectsInfo = value;
                NotifyOfPropertyChange(() => ShowZeroProjectsInfo);
            }
        }

        /// <summary>
        /// Returns dropshadow opacity  based on modal type (Primary is currently chosen)
        /// </summary>
        public double DropShadowOpacity
        {
            get
            {
                // Only Secondary templates, which means only AddTrafficData, get no shadow.
                if (_templateType == Level.Primary)
                    return 0.75;
                else
                    return 0.0;
            }
        }

        /// <summary>
        /// Returns background opacity  based on modal type (Primary is currently chosen)
        /// </summary>
        public double BackgroundOpacity
        {
            get
            {
                if (_templateType == Level.Primary)
                    return 100;
                else
                    return 0.0;
            }
        }

        public TemplateViewModel(Type modalType)
        {
            _currentModalType = modalType;
            // AddTrafficData is the only Secondary modal; every other type is Primary.
            if (modalType == Type.AddTrafficData)
                _templateType = Level.Secondary;
            else
                _templateType = Level.Primary;

            // A Type not listed here leaves ModalContent null.
            switch (_currentModalType)
            {
                case Type.EditProject:
                    ModalContent = new EditProjectViewModel();
                    break;
                case Type.AddNewProject:
                    ModalContent = new AddNewProjectViewModel();

                    //Future Proofing For Possible Startup Project
                    if (Project.AllProjects.Count < 1)
                        ShowZeroProjectsInfo = true;
                    break;
                case Type.CreateNewProject:
                    ModalContent = new CreateNewProjectViewModel();

                    //Future Proofing For Possible Startup Project
                    if (Project.AllProjects.Count < 1)
                        ShowZeroProjectsInfo = true;
                    break;
                case Type.Export:
                    ModalContent = new ExportViewModel();
                    break;
                case Type.ExportRawTraffic:
                    ModalContent = new ExportRawTrafficViewModel();
                    break;
                case Type.AddTrafficData:
                    ModalContent = new AddTrafficDataControllerViewModel(false);
                    break;
                case Type.ChartSettings:
                    ModalContent = new ChartSettingsViewModel();
                    break;
            }
        }

        /// <summary>
        /// Implements the interface but ignores every message.
        /// </summary>
        public void Handle(Messages message) { }
    }
}
