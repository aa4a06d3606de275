/*
 * Defines five entries for the office-style menu, each a subclass of OfficeMenu.MenuItem that
 * differs only in its icon and its text key. Each constructor loads its icon from an image
 * resource packed into the Picolino assembly. It then hooks App.Config.LanguageChanged so the
 * caption is looked up again on every language switch. Finally it sets the caption once directly,
 * so the text is filled before any switch happens.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;

namespace Picolino.Controls.OfficeMenuItems
{
    class Overview : OfficeMenu.MenuItem
    {
        public Overview()
        {
            // The pack URI names a resource built into the Picolino assembly; BitmapImage loads it
            // here, so a bad path surfaces in the constructor.
            ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Picolino;component/Controls/OfficeMenuItems/menu_overview.png"));


            {
                // Runs setLang again on each language change, so the caption follows whatever
                // language App.Config currently holds.
                App.Config.LanguageChanged += delegate
                {
                    setLang();
                };
            }
            setLang();
        }

        /// <summary>
        /// Any exception from reading the language or its entry is swallowed, so ButtonText keeps
        /// its previous value (unset on the first call) and construction is not aborted.
        /// </summary>
        void setLang()
        {
            try
            {
                ButtonText = App.Config.Language.GetEntry("pico.menu.overview");
            }
            catch { }
        }
    }

    class NewAlbum : OfficeMenu.MenuItem
    {
        public NewAlbum()
        {

            ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Picolino;component/Controls/OfficeMenuItems/menu_new_album.png"));


            {
                App.Config.LanguageChanged += delegate
                {
                    setLang();
                };
            }
            setLang();
        }

        void setLang()
        {
            try
            {
                ButtonText = App.Config.Language.GetEntry("pico.menu.new.album");
            }
            catch { }
        }
    }

    class EditAlbums : OfficeMenu.MenuItem
    {

        public EditAlbums()
        {
            ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Picolino;component/Controls/OfficeMenuItems/menu_edit_albums.png"));


            {
                App.Config.LanguageChanged += delegate
                {
                    setLang();
                };
            }
            setLang();
        }

        void setLang()
        {
            try
            {
                ButtonText = App.Config.Language.GetEntry("pico.menu.edit.album");
            }
            catch { }
        }
    }

    class Settings : OfficeMenu.MenuItem
    {
        public Settings()
        {
            ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Picolino;component/Controls/OfficeMenuItems/menu_settings.png"));


            {
                App.Config.LanguageChanged += delegate
                {
                    setLang();
                };
            }
            setLang();
        }

        void setLang()
        {
            try
            {
                ButtonText = App.Config.Language.GetEntry("pico.menu.settings");
            }
            catch { }
        }
    }

    class Website : OfficeMenu.MenuItem
    {

        public Website()
        {
            // Website is the only entry here that turns ToggleMode off; the others keep the base
            // class setting.
            ToggleMode = false;
            ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Picolino;component/Controls/OfficeMenuItems/menu_website.png"));


            {
                App.Config.LanguageChanged += delegate
                {
                    setLang();
                };
            }
            setLang();
        }

        void setLang()
        {
            try
            {
                ButtonText = App.Config.Language.GetEntry("pico.menu.website");
            }
            catch { }
        }
    }
}
