using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace OfficeMenu
{
    public partial class Menu : UserControl
    {
 
        private ItemList<MenuItem> m_items;

        /// <summary>
        /// The buttons follow whichever list is set here: the old list's buttons go, the new
        /// list's entries get theirs.
        /// </summary>
        public ItemList<MenuItem> Items
        {
            get { return m_items; }
            set
            {
                if (m_items != null)
                {
                    m_items.Added -= new ItemList<MenuItem>.ItemEventHander(Items_Added);
                    m_items.Removed -= new ItemList<MenuItem>.ItemEventHander(Items_Removed);
                    foreach (MenuItem item in m_items) Items_Removed(m_items, item);
                }
                m_items = value;
                m_items.Added += new ItemList<MenuItem>.ItemEventHander(Items_Added);
                m_items.Removed += new ItemList<MenuItem>.ItemEventHander(Items_Removed);
                foreach (MenuItem item in m_items) Items_Added(m_items, item);
            }
        }
        
        
        private Item m_activItem;

        public Menu()
        {
            // The Items setter attaches the handlers; the list stays empty until the stack panel
            // exists.
            Items = new ItemList<MenuItem>();
            InitializeComponent();
        }

        void Items_Removed(ItemList<MenuItem> sender, MenuItem item)
        {
            m_stackPanel.Children.Remove(item.Item);
        }

        void Items_Added(ItemList<MenuItem> sender, MenuItem item)
        {
           // Each added MenuItem gets a fresh Item, placed at the entry's list index.
           item.Item = new Item();
           item.Item.MenuItem = item;
           item.Item.ToggleOn += new EventHandler(Item_ToggleOn);
           m_stackPanel.Children.Insert(sender.IndexOf(item), item.Item);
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
