using System;
using AbFlexTrans;
using BelbeTia;

namespace Picolino
{
    /// <summary>
    /// The app's configuration (App.Config): the current language and its change, which every page
    /// listens to, and the remembered answers, all kept by AppHost.
    /// </summary>
    public class Settings
    {
        public LanguageInfo Language
        {
            get { return AppHost.Language; }
            set { AppHost.Language = value; }
        }

        public event EventHandler LanguageChanged
        {
            add { AppHost.CurrentLanguageChanged += value; }
            remove { AppHost.CurrentLanguageChanged -= value; }
        }

        public LanguageInfo[] GetLanguages()
        {
            return AppHost.GetLanguages();
        }

        /// <summary>
        /// The user asked not to be told again that deleting an uploaded picture does not give the
        /// upload back.
        /// </summary>
        public bool HiddenFileDeleteMsg
        {
            get { return AppHost.Keeper.GetValue("HiddenFileDeleteMsg", false); }
            set { AppHost.Keeper.SetEntry("HiddenFileDeleteMsg", value); }
        }

        /// <summary>
        /// The user confirmed holding the rights to the pictures uploaded.
        /// </summary>
        public bool CopyrightQust
        {
            get { return AppHost.Keeper.GetValue("CopyrightQust", false); }
            set { AppHost.Keeper.SetEntry("CopyrightQust", value); }
        }
    }
}
