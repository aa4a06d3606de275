/*
 * A WPF user control acts as a menu button. It shows its state by making one of three overlay
 * images visible (mouse-over, selected or pressed), or none of them. Mouse handlers update the
 * m_mouseInside and m_pressed flags, and SetActivType turns those flags, together with m_toggle
 * and m_blinked, into ActivType, which sets which overlay is visible. Setting MenuItem copies the
 * model's text, icon and toggle mode into the control and routes this control's Click and ToggleOn
 * events back to that model. In toggle mode a mouse-down turns Toggle on, and Toggle raises
 * ToggleOn only on a change from false to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OfficeMenu
{
    /// <summary>
    /// Interaction logic for Item.xaml
    /// </summary>
    public partial class Item : UserControl
    {
        public event RoutedEventHandler Click;
        public bool ToggleMode { set; get; }
        /// <summary>
        /// Does nothing while already blinking. Otherwise it sets m_blinked, which SetActivType
        /// treats like hovering, and starts the "Blink" storyboard resource.
        /// </summary>
        public  void StartBlink()
        {
            if (m_blinked == false)
            {
                m_blinked = true;
                SetActivType();
                (this.FindResource("Blink") as System.Windows.Media.Animation.Storyboard).Begin(this);
            }
        }

        /// <summary>
        /// Restarts Blink each time it completes while m_blinked is still true, so the blink
        /// repeats until a mouse-down clears the flag.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            if (m_blinked == true)
                (this.FindResource("Blink") as System.Windows.Media.Animation.Storyboard).Begin(this);
        }

        public enum ImageTypes {      Background,   MouseOver,   Selected,   Pressed } 

        private ImageTypes m_activType;
        

        /// <summary>
        /// At most one overlay is visible at a time: Background hides all three, and the final else
        /// branch handles Selected.
        /// </summary>
        public ImageTypes ActivType
        { 
            get
            { 
                return m_activType; 
            } 
            set
            {
                if (value == Item.ImageTypes.Background)
                {
                    m_imageMouseOver.Visibility = System.Windows.Visibility.Hidden;
                    m_imageSelected.Visibility = System.Windows.Visibility.Hidden;
                    m_imagePressed.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (value == Item.ImageTypes.MouseOver)
                {
                    m_imageMouseOver.Visibility = System.Windows.Visibility.Visible;
                    m_imageSelected.Visibility = System.Windows.Visibility.Hidden;
                    m_imagePressed.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (value == Item.ImageTypes.Pressed)
                {
                    m_imageMouseOver.Visibility = System.Windows.Visibility.Hidden;
                    m_imageSelected.Visibility = System.Windows.Visibility.Hidden;
                    m_imagePressed.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_imageMouseOver.Visibility = System.Windows.Visibility.Hidden;
                    m_imageSelected.Visibility = System.Windows.Visibility.Visible;
                    m_imagePressed.Visibility = System.Windows.Visibility.Hidden;

                }
                m_activType = value; 
            } 
        }


        public event EventHandler ToggleOn;
        private bool m_toggle;
        private bool m_blinked;
        private bool m_mouseInside;
        private bool m_pressed;

        /// <summary>
        /// Acts only when the value changes. ToggleOn is raised only when the value becomes true,
        /// so clearing it, as Menu does for the other buttons, raises no event. The look is
        /// refreshed afterwards in both cases.
        /// </summary>
        public bool Toggle 
        { 
            set
            {
                if (m_toggle != value)
                {
                    m_toggle = value;
                    if (ToggleOn != null)
                        if (m_toggle == true)
                            ToggleOn(this,new EventArgs());

                    SetActivType();
                }
             } 
            get 
            { 
                return m_toggle; 
            } 
        }
       
        private MenuItem m_menuItem;


        /// <summary>
        /// The value must not be null because it is read straight away. Text, icon and toggle mode
        /// are copied once at this point.
        /// </summary>
        public MenuItem MenuItem 
        {
            get
            {
                return m_menuItem;
            }
            set
            {
                m_menuItem = value;
                ButtonText = m_menuItem.ButtonText;
                IconSource = m_menuItem.ImageSource;
                ToggleMode = m_menuItem.ToggleMode;
                this.Click += new RoutedEventHandler(Item_Click);
                this.ToggleOn += new EventHandler(Item_ToggleOn);
            }
        }

        void Item_ToggleOn(object sender, EventArgs e)
        {
            m_menuItem.OnToggleOn();
        }

        void Item_Click(object sender, RoutedEventArgs e)
        {
            m_menuItem.OnClick(e);
        }        

        /// <summary>
        /// SetActivType must run after InitializeComponent, because it sets the visibility of image
        /// elements that the XAML creates.
        /// </summary>
        public Item()
        {
            ToggleMode = true;
            InitializeComponent();
            SetActivType();
        }

        public string ButtonText
        {
            get { return m_textBlock.Text; }
            set { m_textBlock.Text = value;}
        }

        public ImageSource IconSource
        {
            get { return m_icon.Source; }
            set { m_icon.Source = value;}
        }

        /// <summary>
        /// The checks run in order of priority: toggled, then pressed, then hovering or blinking.
        /// For example, a toggled button under a pressed mouse still shows Selected.
        /// </summary>
        public void SetActivType()
        {

            if (m_toggle == true)
            {
                ActivType = ImageTypes.Selected;
            }
            else if (m_pressed)
            {
                ActivType = ImageTypes.Pressed;
            }
            else if (m_mouseInside == true ||  m_blinked == true)
            {
                ActivType = ImageTypes.MouseOver;
            }
            else
            {
                ActivType = ImageTypes.Background;
            }
        }

        /// <summary>
        /// A press stops the blink loop. In toggle mode it also toggles the button on, which makes
        /// Menu clear all the other buttons.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e) 
        {
            m_blinked = false;
            m_pressed = true;
            if (this.ToggleMode == true)
            {
                Toggle = true;
            }
            SetActivType();
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e) 
        {
            
            m_mouseInside  = true;
            SetActivType();
            
        }

        /// <summary>
        /// Leaving also clears m_pressed, so a button released outside the control does not keep
        /// the pressed look.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e) 
        {
            
            m_mouseInside  = false;
            m_pressed = false;
            SetActivType();
        }

        /// <summary>
        /// The look is refreshed before Click is raised. Click gets a new RoutedEventArgs, not the
        /// mouse event's arguments.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e) 
        {

            m_pressed = false;
            SetActivType(); 
            
            if (Click != null)
                Click(this,new RoutedEventArgs());
        }


    }
}
