/*
 * A plain model of one menu entry holds the text, icon and toggle mode that a linked Item copies.
 * The Item control reports clicks and toggles back through OnClick and OnToggleOn, which re-raise
 * them as this object's Click and ToggleOn events.
 */
using System;

using System.Windows;
using System.Windows.Media;

namespace OfficeMenu
{
    public class MenuItem
    {
        private string m_buttonText;

        public string ButtonText 
        {
            get
            {
                return m_buttonText;
            }
            // Only the text is pushed to a linked Item when it changes; ImageSource and ToggleMode
            // are read only when the Item is bound.
            set
            {
                m_buttonText = value;
                if (Item != null)
                    Item.ButtonText = ButtonText;
            }
        }

        public ImageSource ImageSource { get; set; }
        public bool ToggleMode { get; set; }

        
        public Item Item { get; set; }


        public event RoutedEventHandler Click;
        public event EventHandler ToggleOn;

        /// <summary>
        /// ToggleMode defaults to true, matching the default in Item.
        /// </summary>
        public MenuItem()
        {
            ToggleMode = true;
        }

        internal virtual void OnClick(RoutedEventArgs e)
        {
            if (Click != null)
                Click(this,e);
        }

        internal virtual void OnToggleOn()
        {
            if (ToggleOn != null)
                ToggleOn(this, new EventArgs());
        }

    }
}
