/*
 * A busy indicator. m_isLoading makes repeated Start or Stop calls do nothing. Start begins the
 * looping "mystoryboard" resource and fades the image in over 0.3 s. Stop removes that storyboard
 * and fades the image out.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Picolino.Controls {
	/// <summary>
	/// Interaction logic for Loader.xaml
	/// </summary>
	public partial class Loader : UserControl {
		private Storyboard m_out;
		private Storyboard m_in;
		private Boolean m_isLoading;

		public Loader() {
			InitializeComponent();
			// The fade storyboards target "image" by name, so the name must be registered in this
			// control's scope.
			this.RegisterName("image", this.image);
			m_in = new Storyboard();
			m_in.Children.Add(DrawingHelper.OpacityInAnimation("image", TimeSpan.FromSeconds(0.3)));
			m_out = new Storyboard();
			m_out.Children.Add(DrawingHelper.OpacityOutAnimation("image",TimeSpan.FromSeconds(0.3)));
		}
		public Boolean IsLoading {
			get { return m_isLoading; }
		}
		public void Start() {
			if (!IsLoading) {
				m_isLoading = true;
				// Begun controllable, so that Stop can remove it.
				((Storyboard)this.FindResource("mystoryboard")).Begin(this, true);
				this.m_in.Begin(this);
			}
		}
		public void Stop() {
			if (IsLoading) {
				m_isLoading = false;
				((Storyboard)this.FindResource("mystoryboard")).Remove(this);
				this.m_out.Begin(this);
			}
		}

		private void Storyboard_Completed(object sender, EventArgs e) {
			// Restarting on completion makes the animation repeat until Stop clears m_isLoading.
			if (IsLoading == true) {
				((Storyboard)this.FindResource("mystoryboard")).Begin(this, true);
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {

		}
	}
}
