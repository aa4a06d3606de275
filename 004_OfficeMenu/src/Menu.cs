using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace OfficeMenu
{
    public partial class Menu : UserControl
    {
 
        public ItemList<MenuItem> Items { get; set; }
        
        
        private Item m_activItem;

        public Menu()
        {
            // Items is created before the handlers are attached below; items added in between
            // would get no button.
            Items = new ItemList<MenuItem>();
            InitializeComponent();
            Items.Added += new ItemList<MenuItem>.ItemEventHander(Items_Added);
            Items.Removed += new ItemList<MenuItem>.ItemEventHander(Items_Removed);
        }

        void Items_Removed(ItemList<MenuItem> sender, MenuItem item)
        {
            m_stackPanel.Children.Remove(item.Item);
        }

        void Items_Added(ItemList<MenuItem> sender, MenuItem item)
        {
           // Each added MenuItem gets a fresh Item; its visual order follows the order of Add
           // calls, not the list index used by Insert.
           item.Item = new Item();
           item.Item.MenuItem = item;
           item.Item.ToggleOn += new EventHandler(Item_ToggleOn);
           m_stackPanel.Children.Add(item.Item);
        }

        void Item_ToggleOn(object sender, EventArgs e)
        {
            // Only one item stays toggled: all others are switched off, which raises no ToggleOn
            // because they go to false.
            if (sender != m_activItem)
            {
                m_activItem = sender as Item;
             
                foreach (MenuItem item in this.Items)
                {
                    if (sender != item.Item)
                        item.Item.Toggle = false;
                }
            }
        }
    }
    
}
