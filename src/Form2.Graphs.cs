using System;
using System.Drawing;
using System.Windows.Forms;

namespace BARGAME
{
	public partial class Form2
	{
		public delegate void SetImageDelegate(PictureBox box, Image image);

		private unsafe void winningbars(double* data, int count, int pane)
		{
			this.drawgraph(data, count, pane, 0);
		}

		private unsafe void winners(double* data, int count, int pane)
		{
			this.drawgraph(data + 100, count, pane, 0);
		}

		private unsafe void avgstratscores(double* data, int count, int pane)
		{
			this.drawgraph(data + 200, count, pane, 0);
		}

		private unsafe void beststrat(double* data, int count, int pane)
		{
			this.drawgraph(data + 300, count, pane, 0);
		}

		private unsafe void numdeaths(double* data, int count, int pane)
		{
			this.drawgraph(data + 400, count, pane, 0);
		}

		private unsafe void bardist(double* data, int count, int pane)
		{
			this.drawgraph(data + 500, count, pane, 1);
		}

		// Scales count values to the 480 x 480 box, as a line or as one bar each, and writes the
		// lowest and highest value on it; pane 0 is the left box, pane 1 the right one.
		private unsafe void drawgraph(double* series, int count, int pane, int bars)
		{
			double lo = series[0];
			double hi = series[0];
			for (int i = 1; i < count; i++)
			{
				lo = Math.Min(lo, series[i]);
				hi = Math.Max(hi, series[i]);
			}
			// Bars stand on zero where no value is below it.
			double bottom = bars != 0 ? Math.Min(0, lo) : lo;
			double scale = 440 / (hi > bottom ? hi - bottom : 1);
			Bitmap bitmap = new Bitmap(480, 480);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
				PointF[] points = new PointF[count];
				for (int i = 0; i < count; i++)
				{
					float y = (float)(460 - (series[i] - bottom) * scale);
					if (bars != 0)
					{
						g.FillRectangle(Brushes.Blue, i * 480f / count + 2, y, 480f / count - 4, 460 - y);
					}
					else
					{
						points[i] = new PointF(i * 479f / (count - 1), y);
					}
				}
				if (bars == 0)
				{
					g.DrawLines(Pens.Blue, points);
				}
				g.DrawString("highest: " + hi.ToString("0.##"), this.Font, Brushes.Black, 0, 0);
				g.DrawString("lowest: " + lo.ToString("0.##"), this.Font, Brushes.Black, 0, 462);
			}
			this.SetImage(pane == 0 ? this.pictureBox2 : this.pictureBox1, bitmap);
		}

		private void SetImage(PictureBox box, Image image)
		{
			// Off the UI thread this re-enters itself through Invoke, as SetText does.
			if (box.InvokeRequired)
			{
				this.Invoke(new Form2.SetImageDelegate(this.SetImage), new object[] { box, image });
				return;
			}
			Image old = box.Image;
			box.Image = image;
			if (old != null)
			{
				old.Dispose();
			}
		}
	}
}
