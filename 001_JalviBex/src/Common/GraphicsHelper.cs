/*
 * Draws text with GDI+: a labeled frame, or a message centered horizontally on a form. DrawLabel
 * and DrawCenteredMessage create the font or Graphics themselves and pass them to the WithFont or
 * OnGraphics variant.
 */
namespace Common
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>Message levels; DrawCenteredMessage draws only Medium.</summary>
  public enum SeverityLevel
  {
    Medium
  }

  /// <summary>
  /// Drawing helpers.
  /// </summary>
  public class GraphicsHelper 
  {
    public static void DrawLabel(System.Drawing.Graphics g, Rectangle r, String text, Color c)
    {
      using (Font font = new Font("Tahoma", 8, FontStyle.Bold))
        DrawLabelWithFont(g, r, text, c, font);
    }


    /// <summary>
    /// Draws a frame around r whose top edge passes through the middle of the label text. The top
    /// edge breaks around the text.
    /// </summary>
    public static void DrawLabelWithFont(System.Drawing.Graphics g, Rectangle r, String text, Color c, Font font)
    {
      SizeF size = g.MeasureString(text, font);

      // The text begins 8 px in, and the top edge resumes 4 px after the text. For example, r at
      // (0,0) with text 40x12 gives pt1 = (52,6).
      Point pt1 = new Point(r.Left + 4 + 4 + (int) size.Width + 4, r.Top + (int) (size.Height / 2));
      Point pt2 = new Point(r.Right, pt1.Y);
      Point pt3 = new Point(pt2.X, r.Bottom);
      Point pt4 = new Point(r.Left, pt3.Y);
      // The last two segments draw the 4 px stub left of the text, which closes the frame except
      // for the text gap.
      Point pt5 = new Point(r.Left, pt1.Y); 
      Point pt6 = new Point(r.Left + 4, pt1.Y);

      Pen pen = new Pen(c);
      g.DrawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
      g.DrawLine(pen, pt2.X, pt2.Y, pt3.X, pt3.Y);
      g.DrawLine(pen, pt3.X, pt3.Y, pt4.X, pt4.Y);
      g.DrawLine(pen, pt4.X, pt4.Y, pt5.X, pt5.Y);
      g.DrawLine(pen, pt5.X, pt5.Y, pt6.X, pt6.Y);
      pen.Dispose();

      Brush brush = new SolidBrush(c);
      g.DrawString(text, font, brush, r.Left + 4 + 4, r.Top);
      brush.Dispose();
    }

    static public void DrawCenteredMessage(string str, Font font, Form w, SeverityLevel level, int y)
    {
      using (System.Drawing.Graphics g = w.CreateGraphics()) 
      {
        DrawCenteredMessageOnGraphics(str, font, w, level, y, g);
      }
    }


    static public void DrawCenteredMessageOnGraphics(string str, Font font, Form w, SeverityLevel level, int y, System.Drawing.Graphics g)
    {
      // Levels other than Medium draw nothing.
      if (level != SeverityLevel.Medium)
        return;

      int nw = (int) g.MeasureString(str, font).Width;
      // Centers on the whole form width. For example, a 240 px form and 100 px text give x = 70.
      int nx = (w.Width-nw)/2;

      using (SolidBrush brush = new SolidBrush(Color.Black))
        g.DrawString(str, font, brush, nx, y);
    }

    private GraphicsHelper()
    {
    }
  }
}
