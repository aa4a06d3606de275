/*
 * Hosts one element at a time in m_grid: Show replaces whatever was there, and Displayed reads it
 * back, or gives null while nothing has been shown.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;

namespace Picolino.Controls
{
    /// <summary>
    /// Interaktionslogik für UserControlDialog.xaml
    /// </summary>
    public partial class UserControlDialog : UserControl
    {
        public UserControlDialog()
        {
            InitializeComponent();
        }

        public UIElement Displayed
        {
            get
            {
                UIElement ret = null;
                if (m_grid.Children.Count > 0)
                {
                    ret = m_grid.Children[0];
                }
                return ret;
            }
        }

        public void Show(UIElement element)
        {
            // Clearing first keeps at most one child, which is what Displayed relies on when it
            // returns index 0.
            m_grid.Children.Clear();
            m_grid.Children.Add(element);
        }
    }
}
