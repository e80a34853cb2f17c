/*
 * A green LED indicator built on the gradient panel with an elliptical gradient and a flat border.
 * The On property picks a bright or dark green colour pair, and each colour assignment makes the
 * base class rebuild its background bitmap.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Perception.RPC.Demo
{
	public class GreenLED : Gradientpanel
	{  
		 #region "Green On/Off LED functions"
		bool m_bON = false;
		[Browsable(true), Category("Appearance Extended")]
		[Description("Switch on or off the green LED")]
		public bool On {
			get { return m_bON;}
			set { 
				m_bON = value;
				Status(m_bON);
			}
		}
		#endregion
		 #region "Constructor and Overrides"
		private System.ComponentModel.IContainer components;
		public GreenLED() : base() {
			InitializeComponent();
			GreenLedInit();
		}
		public GreenLED(System.ComponentModel.IContainer container) : base() {
			container.Add(this);
			InitializeComponent();
			GreenLedInit();
		}
		/// <summary>
		/// Runs after the base constructor has already drawn its default colours, so it overrides
		/// them with the LED's off-state look.
		/// </summary>
		private void GreenLedInit() {
			Border3DStyle = Border3DStyle.Flat;
			GradientStyle = eGradientPanelStyle.Eliptical;
			BackgroundImageLayout = ImageLayout.Stretch;
			Status(m_bON);
		}
		/// <summary>
		/// Each of the two colour assignments rebuilds the bitmap. The first rebuild briefly pairs
		/// the new end colour with the old start colour before the second replaces it.
		/// </summary>
		private void Status(bool bOn) {
            if(bOn) {
			    PageEndColor = Color.DarkGreen;
			    PageStartColor = Color.LawnGreen;
            } else {
			    PageEndColor = Color.Green;
			    PageStartColor = Color.FromArgb(28,57,8);
            }
			Invalidate();
		}
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
	// class
}
// namespace
