/*
 * A clickable text label. Text wraps the inner TextBlock, and hovering paints it with
 * MouseOverBrush. Leaving the text clears that local brush so the inherited color returns. A
 * mouse-up raises Click unless the control is Hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Picolino.Controls {
	/// <summary>
	/// Interaction logic for Link.xaml
	/// </summary>
	public partial class Link : UserControl {
		public event MouseButtonEventHandler Click;
		public String Text {
			get { return m_text.Text; }
			set { m_text.Text = value; }
		}
		public Brush MouseOverBrush {
			get;
			set;
		}
		public Link() {
			// This default is set in the constructor, so a value assigned by the control's user
			// afterwards replaces it.
			this.MouseOverBrush = new SolidColorBrush(Color.FromRgb(27,119,204));
			InitializeComponent();
			// m_text inherits Foreground from this control, as it is now and as it changes.
		}

		private void m_text_MouseEnter(object sender, MouseEventArgs e) {
			this.m_text.Foreground = this.MouseOverBrush;
		}

		private void m_text_MouseLeave(object sender, MouseEventArgs e) {
			// ClearValue rather than setting a brush lets inheritance resume.
			this.m_text.ClearValue(TextBlock.ForegroundProperty);
		}

		private void m_text_MouseUp(object sender, MouseButtonEventArgs e) {
			if (Click != null && this.Visibility != System.Windows.Visibility.Hidden)
				Click(this, e);
		}
	}
}
