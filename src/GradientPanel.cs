/*
 * Panel whose background is a horizontal gradient from light gray to white smoke across the client
 * area, redrawn on every resize and scroll so the gradient always spans the visible area.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

public class GradientPanel : Panel
{
    public GradientPanel()
    {
        this.ResizeRedraw = true;
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        // LinearGradientBrush throws for a rectangle with zero width or height, which occurs while
        // the panel is collapsed or minimized.
        if (this.ClientRectangle.Width == 0 || this.ClientRectangle.Height == 0)
            return;

        using (LinearGradientBrush b = new LinearGradientBrush(this.ClientRectangle,
                                                                Color.LightGray,
                                                                Color.WhiteSmoke,
                                                                LinearGradientMode.Horizontal))
        {
            e.Graphics.FillRectangle(b, this.ClientRectangle);
        }
    }

    protected override void OnScroll(ScrollEventArgs se)
    {
        this.Invalidate();
        base.OnScroll(se);
    }
}
