/*
 * Steps through a list of pages, showing one at a time in m_grid with fade transitions. GoTo adds
 * the target page to the grid and builds its WizardAnimation on first use. It then plays the
 * current page's fade-out and the new page's fade-in in one storyboard. When a fade-out completes,
 * removeElement takes that page off the grid and performs any jump to it that was requested while
 * it was still fading.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace Picolino.Controls
{
    /// <summary>
    /// Interaktionslogik für Wizard.xaml
    /// </summary>
    public partial class Wizard : UserControl
    {
        private List<System.Windows.UIElement> m_items = new List<System.Windows.UIElement>();
        private Dictionary<System.Windows.UIElement, WizardAnimation> m_animations = new Dictionary<System.Windows.UIElement, WizardAnimation>();
        private List<System.Windows.UIElement> m_insertAfterRemove = new List<System.Windows.UIElement>();
        /// <summary>
        /// -1 means no page shown yet; GoTo changes it only after starting a transition.
        /// </summary>
        private int m_index = -1;

        [Bindable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        public List<System.Windows.UIElement> Items
        {
            get
            {
                return m_items;
            }
        }

        public int Index
        {
            get
            {
                return m_index;
            }
            set
            {
                // GoTo's bool result is dropped, so setting an out-of-range value leaves Index
                // unchanged without any error.
                GoTo(value);
            }
        }

        public System.Windows.UIElement ActivItem
        {
            get
            {
                System.Windows.UIElement ret = null;
                if (m_index >= 0 && m_index < Items.Count)
                {
                    ret = Items[m_index];
                }
                return ret;
            }
        }

        public Wizard()
        {
            InitializeComponent();
        }

        private void removeElement(System.Windows.UIElement element)
        {
            m_grid.Children.Remove(element);
            // The queued entry is the removed element itself, so the GoTo below re-adds that same
            // page. Example: leave page 0 for page 1, then call GoTo(0) before page 0 has faded;
            // it is queued, and here it leaves the grid, so GoTo(0) takes the add branch and fades
            // 1 out and 0 in.
            int idx = m_insertAfterRemove.IndexOf(element);
            if (idx != -1)
            {
                GoTo(m_items.IndexOf(m_insertAfterRemove[idx]));
                m_insertAfterRemove.Remove(element);
            }
        }

        private void createAnimations(int index)
        {
            // The registered name is this.Name plus the index, e.g. wizard3 for index 3 of a
            // control named wizard. Each page gets this only once, because GoTo checks
            // m_animations first.
            m_animations.Add(Items[index], new WizardAnimation(this, removeElement, Items[index], this.Name + index));
        }

        public bool GoTo(int index)
        {
            bool ret = false;
            if (index >= 0 && index < Items.Count)
            {
                if (m_grid.Children.IndexOf(Items[index]) == -1)
                {
                    // Starts transparent so the page is not seen at full opacity before its
                    // fade-in runs.
                    Items[index].Opacity = 0;
                    m_grid.Children.Add(Items[index]);
                    if (!m_animations.ContainsKey(Items[index]))
                    {
                        createAnimations(index);
                    }
                    Storyboard storyboard = new Storyboard();
                    if (ActivItem != null)
                    {
                        // Out is taken while m_index still points at the page being left, so that
                        // page fades out.
                        storyboard.Children.Add(m_animations[Items[m_index]].Out);
                    }
                    storyboard.Children.Add(m_animations[Items[index]].In);
                    storyboard.Begin(this);
                    m_index = index;
                    ret = true;
                }
                else if (index != m_index)
                {
                    // A page still fading out: GoTo returns false here; the move happens later in
                    // removeElement. The page already shown needs no move.
                    m_insertAfterRemove.Add(Items[index]);
                }
            }
            return ret;
        }

        public bool GoToNext()
        {
            return GoTo(m_index + 1);
        }

        public bool GoToPrevious()
        {
            return GoTo(m_index - 1);
        }
    }

    internal class WizardAnimation
    {
        public delegate void ElementLeaveEventHandler(System.Windows.UIElement element);

        private ElementLeaveEventHandler m_eventHandler;

        public System.Windows.Media.Animation.DoubleAnimation In { get; set; }

        public System.Windows.Media.Animation.DoubleAnimation Out { get; set; }

        public System.Windows.UIElement Element { get; set; }

        public string Name { get; set; }

        public WizardAnimation(UserControl control, ElementLeaveEventHandler eventHandler, System.Windows.UIElement element, string name)
        {
            m_eventHandler = eventHandler;
            Element = element;
            control.RegisterName(name, element);
            Name = name;
            In = DrawingHelper.OpacityInAnimation(name);
            Out = DrawingHelper.OpacityOutAnimation(name);
            // The end of the fade-out hands the element to removeElement, which is what takes
            // faded pages off the grid.
            Out.Completed += delegate
            {
                m_eventHandler(Element);
            };
        }
    }
}
