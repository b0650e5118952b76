/*
 * Drives a shown Form2 from the test thread. run clicks the start and pause button, and pump
 * handles window messages while it waits, so the worker thread's Invoke calls can finish. The
 * tests then check the round figures in ultimategraph, the text box, the wait per round, both
 * pictures, and closing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace BARGAME
{
	public unsafe class FormTests
	{
		// Handles the form's messages, the worker's Invoke calls among them, until done holds.
		private static void pump(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// Invoke from the worker blocks until this thread handles its message, so waiting
			// without DoEvents would stall both threads; 20 seconds is the limit.
			while (!done() && watch.ElapsedMilliseconds < 20000)
			{
				Application.DoEvents();
			}
			Assert.True(done());
		}

		private static T control<T>(Form2 form, string name) where T : Control
		{
			return (T)form.Controls[name];
		}

		private static Form2 show()
		{
			Form2 form = Program.makeform();
			form.Show();
			return form;
		}

		// Clicks Start simulation, waits for rounds more rounds, and clicks Pause simulation.
		private static void run(Form2 form, int rounds)
		{
			int turn = form.turn;
			control<Button>(form, "button2").PerformClick();
			Assert.Equal("Pause simulation", control<Button>(form, "button2").Text);
			pump(() => form.turn >= turn + rounds);
			control<Button>(form, "button2").PerformClick();
			// Waiting for the worker to end keeps the figures still while the test reads them.
			pump(() => !form.backendthread.IsAlive);
			Assert.Equal("Start simulation", control<Button>(form, "button2").Text);
		}

		[Fact]
		public void startopensthewindowwithatownandazerobuffer()
		{
			Form2 form = show();
			Assert.Equal("B.A.R.G.A.M.E.", form.Text);
			Assert.Equal(form.numbars, form.town->numbars);
			for (int i = 0; i < 500 + form.numbars; i++)
			{
				Assert.Equal(0.0, form.ultimategraph[i]);
			}
			form.Close();
		}

		[Fact]
		public void pauseandstartcarryonfromthesameround()
		{
			Form2 form = show();
			List<string> shown = new List<string>();
			TextBox box = control<TextBox>(form, "textBox1");
			box.TextChanged += (sender, e) => shown.Add(box.Text);
			// 10 ms a round, so that it pauses within the first 100 rounds.
			control<HScrollBar>(form, "hScrollBar1").Value = 90;
			run(form, 5);
			int turn = form.turn;
			// The upper bound keeps the round inside the first 100 slots of each series.
			Assert.InRange(turn, 5, 99);
			// The last round's figures, as the form read them from the town.
			Assert.Equal(form.town->stats.numwinners, form.ultimategraph[100 + turn - 1]);
			Assert.Equal(form.town->stats.avgscore, form.ultimategraph[200 + turn - 1]);
			Assert.Equal(form.town->stats.numdeaths, form.ultimategraph[400 + turn - 1]);
			double[] before = new double[500];
			for (int i = 0; i < 500; i++)
			{
				before[i] = form.ultimategraph[i];
			}
			run(form, 5);
			for (int i = 0; i < 500; i++)
			{
				// Only rounds played before the pause are compared, since the resumed rounds write
				// the later slots.
				if (i % 100 < turn)
				{
					Assert.Equal(before[i], form.ultimategraph[i]);
				}
			}
			// The text box is expected to change once a round and to show round numbers from 0.
			Assert.Equal(form.turn, shown.Count);
			for (int i = 0; i < shown.Count; i++)
			{
				Assert.Equal(i.ToString(), shown[i]);
			}
			// Pause and Start at once: the rounds still run one at a time, each after its wait.
			control<HScrollBar>(form, "hScrollBar1").Value = 86;
			turn = form.turn;
			Stopwatch watch = Stopwatch.StartNew();
			control<Button>(form, "button2").PerformClick();
			control<Button>(form, "button2").PerformClick();
			control<Button>(form, "button2").PerformClick();
			pump(() => form.turn >= turn + 10);
			// At 50 ms a round, ten rounds need at least 500 ms, so every round kept its wait
			// through the quick clicks.
			Assert.True(watch.ElapsedMilliseconds >= 10 * 50);
			form.Close();
		}

		[Fact]
		public void scrollbarsetsthewait()
		{
			Form2 form = show();
			control<HScrollBar>(form, "hScrollBar1").Value = 86;
			Stopwatch watch = Stopwatch.StartNew();
			run(form, 4);
			Assert.Equal(50, form.sleepytime);
			Assert.True(watch.ElapsedMilliseconds >= 4 * 50);
			form.Close();
		}

		[Fact]
		public void eachcomboboxdrawsitsseriesinitspicture()
		{
			Form2 form = show();
			PictureBox left = control<PictureBox>(form, "pictureBox2");
			PictureBox right = control<PictureBox>(form, "pictureBox1");
			control<ComboBox>(form, "comboBox1").SelectedIndex = 2;
			control<ComboBox>(form, "comboBox2").SelectedIndex = 5;
			run(form, 5);
			// Wins per bar: one bar each, as high as its total against the highest total.
			Bitmap bars = (Bitmap)right.Image;
			// Starting at 1 gives zero-height bars for an all-zero series, as drawgraph then
			// scales by a range of 1.
			double highest = 1;
			for (int b = 0; b < form.numbars; b++)
			{
				highest = Math.Max(highest, form.ultimategraph[500 + b]);
			}
			for (int b = 0; b < form.numbars; b++)
			{
				int drawn = 0;
				for (int y = 0; y < 460; y++)
				{
					// Samples the middle of bar b: with 3 bars each slot is 160 pixels wide, so
					// bar 1 is read at x = 240.
					Color pixel = bars.GetPixel(b * 480 / form.numbars + 80, y);
					// Counts bar pixels only, leaving out the white background and the black text.
					drawn += pixel.B > pixel.R + 100 ? 1 : 0;
				}
				// A bar stands value / highest * 440 pixels tall; the 2 pixel margin covers
				// rounding at the rectangle's edges.
				Assert.InRange(drawn, form.ultimategraph[500 + b] / highest * 440 - 2, form.ultimategraph[500 + b] / highest * 440 + 2);
			}
			Image winners = left.Image;
			Assert.NotNull(winners);
			control<ComboBox>(form, "comboBox2").SelectedIndex = 0;
			right.Image = null;
			run(form, 5);
			// The left picture got a new bitmap, while the right one, with its combo box at index
			// 0, is expected to get none.
			Assert.NotSame(winners, left.Image);
			Assert.Null(right.Image);
			form.Close();
		}

		[Fact]
		public void closestopstheroundsandreleasesthetown()
		{
			Form2 form = show();
			control<Button>(form, "button2").PerformClick();
			pump(() => form.turn >= 3);
			form.Close();
			Assert.False(form.backendthread.IsAlive);
			Assert.True(form.IsDisposed);
		}
	}
}
