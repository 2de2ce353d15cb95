/*
 * Shows a message with a title, text and either one or two buttons, each running an optional
 * callback. The constructor picks the layout: one button uses slot C, two use slots A and B, and
 * the visibility flags show only the chosen slots. The title, text and button setters are private,
 * so the content is fixed once the object is constructed.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
	[Export(typeof(CautionErrorViewModel))]
	public class CautionErrorViewModel : Screen
	{
		public enum NumberOfButtons
		{
			One,
			Two
		}

		private string _title;
		private string _message;
		private string _buttonATitle;
		private string _buttonBTitle;
		private string _buttonCTitle;
		private bool _buttonAVisibility;
		private bool _buttonBVisibility;
		private bool _buttonCVisibility;

		/// <summary>
		/// The first callback serves both button A and button C; the second serves button B only.
		/// </summary>
		private Action _button1Action;
		private Action _button2Action;

		public string Title
		{
			get { return _title; }
			private set
			{
				_title = value;
				NotifyOfPropertyChange(() => Title);
			}
		}

		public string Message
		{
			get { return _message; }
			private set
			{
				_message = value;
				NotifyOfPropertyChange(() => Message);
			}
		}

		public string ButtonATitle
		{
			get { return _buttonATitle; }
			private set
			{
				_buttonATitle = value;
				NotifyOfPropertyChange(() => ButtonATitle);
			}
		}

		public string ButtonBTitle
		{
			get { return _buttonBTitle; }
			private set
			{
				_buttonBTitle = value;
				NotifyOfPropertyChange(() => ButtonBTitle);
			}
		}

		public string ButtonCTitle
		{
			get { return _buttonCTitle; }
			private set
			{
				_buttonCTitle = value;
				NotifyOfPropertyChange(() => ButtonCTitle);
			}
		}

		public bool ButtonAVisibility
		{
			get { return _buttonAVisibility; }
			private set
			{
				_buttonAVisibility = value;
				NotifyOfPropertyChange(() => ButtonAVisibility);
			}
		}

		public bool ButtonBVisibility
		{
			get { return _buttonBVisibility; }
			private set
			{
				_buttonBVisibility = value;
				NotifyOfPropertyChange(() => ButtonBVisibility);
			}
		}

		public bool ButtonCVisibility
		{
			get { return _buttonCVisibility; }
			private set
			{
				_buttonCVisibility = value;
				NotifyOfPropertyChange(() => ButtonCVisibility);
			}
		}

		public CautionErrorViewModel(string title, string message, NumberOfButtons numberOfButtons = NumberOfButtons.One, string button1Title = null, string button2Title = null, Action button1Action = null, Action button2Action = null)
		{
			Title = title;
			Message = message;

			// In one-button mode, button2Title and button2Action are ignored, and ButtonATitle and
			// ButtonBTitle stay null.
			if (numberOfButtons == NumberOfButtons.One)
			{
				ButtonCTitle = button1Title;
				ButtonAVisibility = false;
				ButtonBVisibility = false;
				ButtonCVisibility = true;
				_button1Action = button1Action;
			}
			else
			{
				ButtonATitle = button1Title;
				ButtonBTitle = button2Title;
				ButtonAVisibility = true;
				ButtonBVisibility = true;
				ButtonCVisibility = false;
				_button1Action = button1Action;
				_button2Action = button2Action;
			}
		}

		/// <summary>
		/// Each button handler does nothing when its callback was not supplied.
		/// </summary>
		public void ButtonA()
		{
			if (_button1Action != null)
				_button1Action();
		}

		public void ButtonB()
		{
			if (_button2Action != null)
				_button2Action();
		}

		/// <summary>
		/// Button C is the lone button of the one-button layout, so it runs the first callback, as
		/// button A does.
		/// </summary>
		public void ButtonC()
		{
			if (_button1Action != null)
				_button1Action();
		}
	}
}
