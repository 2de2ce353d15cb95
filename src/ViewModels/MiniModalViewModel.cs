/*
 * Holds a small message modal with a title, an optional message, an optional spinner and zero, one
 * or two buttons, all fixed at construction because every setter is private. A single button uses
 * slot C alone, and two buttons use slots A and B. Slots A and C both run the first action and
 * slot B the second, so the same action is reached from whichever slot the layout shows. With zero
 * buttons, no titles or actions are stored, and every button method does nothing.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace IxleDex.ViewModels
{

    [Export(typeof(MiniModalViewModel))]
    public class MiniModalViewModel : Screen
    {
        /// <summary>
        /// The integer values match the button count. Any value other than One or Two, including
        /// one cast from another integer, takes the zero-button branch.
        /// </summary>
        public enum NumberOfButtons
        {
            Zero = 0,
            One = 1,
            Two = 2
        }

        #region Properties

        private string _title;
        public string Title
        {
            get => _title;
            private set
            {
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        private string _message;
        public string Message
        {
            get => _message;
            private set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        private string _buttonATitle;
        public string ButtonATitle
        {
            get => _buttonATitle;
            private set
            {
                _buttonATitle = value;
                NotifyOfPropertyChange(() => ButtonATitle);
            }
        }
        
        private string _buttonBTitle;
        public string ButtonBTitle
        {
            get => _buttonBTitle;
            private set
            {
                _buttonBTitle = value;
                NotifyOfPropertyChange(() => ButtonBTitle);
            }
        }
        
        private string _buttonCTitle;
        public string ButtonCTitle
        {
            get => _buttonCTitle;
            private set
            {
                _buttonCTitle = value;
                NotifyOfPropertyChange(() => ButtonCTitle);
            }
        }

        private bool _buttonAVisibility;
        public bool ButtonAVisibility
        {
            get => _buttonAVisibility;
            private set
            {
                _buttonAVisibility = value;
                NotifyOfPropertyChange(() => ButtonAVisibility);
            }
        }
        
        private bool _buttonBVisibility;
        public bool ButtonBVisibility
        {
            get => _buttonBVisibility;
            private set
            {
                _buttonBVisibility = value;
                NotifyOfPropertyChange(() => ButtonBVisibility);
            }
        }
        
        private bool _buttonCVisibility;
        public bool ButtonCVisibility
        {
            get => _buttonCVisibility;
            private set
            {
                _buttonCVisibility = value;
                NotifyOfPropertyChange(() => ButtonCVisibility);
            }
        }

        private bool _spinnerVisibility;
        public bool SpinnerVisibility
        {
            get => _spinnerVisibility;
            private set
            {
                _spinnerVisibility = value;
                NotifyOfPropertyChange(() => SpinnerVisibility);
            }
        }

        #endregion


        #region Constructors

        public MiniModalViewModel(string title
                                , string message = null
                                , NumberOfButtons numberOfButtons = NumberOfButtons.Zero
                                , string button1Title = null
                                , string button2Title = null
                                , Action button1Action = null
                                , Action button2Action = null
                                , bool withSpinner = false)
        {
            Title   = title;
            Message = message;

            if (numberOfButtons == NumberOfButtons.One)
            {
                // The single button goes in slot C, so only ButtonC can be clicked in this layout,
                // and it runs button1Action.
                ButtonCTitle      = button1Title;
                ButtonAVisibility = false;
                ButtonBVisibility = false;
                ButtonCVisibility = true;
                SpinnerVisibility = withSpinner;

                _button1Action = button1Action;
            }
            else if (numberOfButtons == NumberOfButtons.Two)
            {
                // The first title and action go to slot A and the second to slot B. Slot C is
                // hidden even though ButtonC would also run the first action.
                ButtonATitle      = button1Title;
                ButtonBTitle      = button2Title;
                ButtonAVisibility = true;
                ButtonBVisibility = true;
                ButtonCVisibility = false;
                SpinnerVisibility = withSpinner;

                _button1Action = button1Action;
                _button2Action = button2Action;
            }
            else
            {
                // No titles or actions are stored here, so the button methods find null actions
                // and return without doing anything.
                ButtonAVisibility = false;
                ButtonBVisibility = false;
                ButtonCVisibility = false;
                SpinnerVisibility = withSpinner;
            }
        }

        #endregion

        /// <summary>
        /// Either action may be null, and a null action leaves its button doing nothing; nothing in
        /// this class reassigns them after the constructor.
        /// </summary>
        private Action _button1Action;
        private Action _button2Action;

        /// <summary>
        /// Runs the first action in the two-button layout. The same action is reached through
        /// ButtonC in the one-button layout.
        /// </summary>
        public void ButtonA()
        {
            if (_button1Action != null)
            {
                _button1Action.Invoke();
            }
        }

        /// <summary>
        /// Runs the second action, which is only stored in the two-button layout.
        /// </summary>
        public void ButtonB()
        {
            if (_button2Action != null)
            {
                _button2Action.Invoke();
            }
        }

        /// <summary>
        /// Reuses the first action because the one-button layout stores its only action there.
        /// </summary>
        public void ButtonC()
        {
            if (_button1Action != null)
            {
                _button1Action.Invoke();
            }
        }
    }
}
