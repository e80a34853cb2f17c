/*
 * A panel whose background is a colour gradient drawn into a bitmap, with a 3D border painted over
 * it. Setting the start colour, end colour or style calls PaintGradient, which renders a new
 * bitmap at the current size and makes it the BackgroundImage. Changing the border style only
 * invalidates, because the border is drawn in OnPaint on each repaint rather than baked into the
 * bitmap. The bitmap is built at construction and on those property sets, and is stretched to fit
 * when the panel is later resized.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Perception.RPC.Demo
{
  public class Gradientpanel : Panel
  {
    #region "Gradient panel"
    private Color m_PageStartColor = Color.Blue;
    [Browsable(true), Category("Appearance Extended")]
    [Description("Gradient Start color")]
    public Color PageStartColor {
      get { return m_PageStartColor; }
      set {
        m_PageStartColor = value;
        PaintGradient();
      }
    }
    private Color m_PageEndColor = Color.White;
    [Browsable(true), Category("Appearance Extended")]
    [Description("Gradient End color")]
    public Color PageEndColor {
      get { return m_PageEndColor; }
      set {
        m_PageEndColor = value;
        PaintGradient();
      }
    }
    private eGradientPanelStyle m_GradientStyle = eGradientPanelStyle.Eliptical;
    [Browsable(true), Category("Appearance Extended")]
    [Description("Gradient style")]
    public eGradientPanelStyle GradientStyle {
      get { return m_GradientStyle; }
      set {
        m_GradientStyle = value;
        PaintGradient();
      }
    }
    /// <summary>
    /// Protected so subclasses can read it, but assigning the property is what triggers the
    /// repaint.
    /// </summary>
    protected Border3DStyle m_Border3DStyle = Border3DStyle.Etched;
    [Browsable(true), Category("Appearance Extended")]
    [Description("Specifies the 3D border")]
    public Border3DStyle Border3DStyle {
        get { return m_Border3DStyle; }
        set { 
            m_Border3DStyle = value;
            Invalidate();
        }
    }
    #endregion
    #region "Constructor, Overrides and Dispose etc."
    private System.ComponentModel.IContainer components;
    public Gradientpanel() : base() {
      InitializeComponent();
      PaintGradient();
    }
    /// <summary>
    /// Registering with the container lets it dispose the panel along with its other components.
    /// </summary>
    public Gradientpanel(System.ComponentModel.IContainer container) : base() {
      container.Add(this);
      InitializeComponent();
      PaintGradient();
    }
    /// <summary>
    /// Each paint forces BorderStyle to None so the standard border does not overlap the 3D border
    /// drawn below, and turns on double buffering.
    /// </summary>
    protected override void OnPaint(PaintEventArgs pe) {
      BorderStyle = BorderStyle.None;
      DoubleBuffered = true;
      base.OnPaint(pe);
      // draw a 3D-effect border style.
      ControlPaint.DrawBorder3D(pe.Graphics, new Rectangle(0, 0, Width - 1, Height - 1), m_Border3DStyle);
    }
    /// <summary>
    /// Returns without changing anything when either dimension is zero or negative, since a Bitmap
    /// cannot be created with that size.
    /// </summary>
    private void PaintGradient() {
      if(Width <= 0 || Height <= 0) {
        return;
      }
      Bitmap NewBitmap = new Bitmap(Width, Height);
      Graphics g = Graphics.FromImage(NewBitmap);
      if(m_GradientStyle == eGradientPanelStyle.Eliptical) {
        GraphicsPath path = new GraphicsPath();
        // The ellipse is twice the panel's size and centred on it. For a 100x40 panel it spans
        // (-50,-20) with size 200x80, so corner (0,0) gives 0.25+0.25=0.5 and lies inside. The
        // whole panel is therefore filled, and the end colour is reached only outside the panel,
        // leaving the corners blended.
        path.AddEllipse(-Width / 2, -Height / 2, 2 * Width , 2 * Height);
        path.CloseFigure();
        PathGradientBrush pgb = new PathGradientBrush(path);
        pgb.CenterColor = m_PageStartColor;
        pgb.SurroundColors = new Color[] { m_PageEndColor};
        g.FillPath(pgb , path);
        path.Dispose();
        pgb.Dispose();
      } else {     
        Rectangle gradientArea = new Rectangle(0, 0, Width, Height);
        // nice gradients and colors vertical (default), horizontal, backward  or forward diagonal
        LinearGradientMode gradientMode = LinearGradientMode.Vertical;
        if(GradientStyle == eGradientPanelStyle.Horizontal) {
          gradientMode = LinearGradientMode.Horizontal;
        } else if(m_GradientStyle == eGradientPanelStyle.BackwardDiagonal) {
          gradientMode = LinearGradientMode.BackwardDiagonal;
        } else if(m_GradientStyle == eGradientPanelStyle.ForwardDiagonal) {
          gradientMode = LinearGradientMode.ForwardDiagonal;
        }
        LinearGradientBrush gradientBrush = new LinearGradientBrush(gradientArea, PageStartColor, m_PageEndColor, gradientMode);
        g.FillRectangle(gradientBrush, new Rectangle(0, 0, Width, Height));
        gradientBrush.Dispose();
      }
      g.Dispose();
      // The new image is assigned before the old one is disposed, so the control never holds a
      // disposed image.
      Image OldBitmap = BackgroundImage;
      BackgroundImage = NewBitmap;
      if(OldBitmap != null) {
        OldBitmap.Dispose();
      }
      BackgroundImageLayout = ImageLayout.Stretch;
    }
    protected override void Dispose(bool disposing) {
      if(disposing) {
        if(components != null) {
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
}
