/*
 * Hosts a dialog area that shows an AlbumsOverview as soon as it is built, passing that overview
 * the same dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Picolino.Api;
using Picolino.Dialog;

namespace Picolino.Pages
{
    /// <summary>
    /// Interaction logic for EditAlbum.xaml
    /// </summary>
    public partial class EditAlbum : UserControl
    {
        public EditAlbum()
        {
            InitializeComponent();
            m_userControlDialog.Show(new AlbumsOverview() { Dialog = m_userControlDialog });
        }
    }
}
