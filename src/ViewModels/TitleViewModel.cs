/*
 * Exposes the application version as "VERSION {n}" for the title view. The constructor raises the
 * change so bound views read it.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;

using Defines = IxleDex.Utilities.Defines;


namespace IxleDex.ViewModels
{
    [Export(typeof(TitleViewModel))]
    public class TitleViewModel : PropertyChangedBase
    {
        public TitleViewModel()
        {
            NotifyOfPropertyChange(() => AppVersion);
        }

        public String AppVersion
        {
            get { return String.Format("VERSION {0}", Defines.AppVersion); }
        }
    }
}
