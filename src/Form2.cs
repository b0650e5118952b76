/*
 * Runs a round-based simulation. The start button launches a worker thread that, each round, calls
 * playround on the town and folds the stats it returns into the shared ultimategraph buffer. The
 * worker then passes that buffer to the routine chosen in each combo box, sleeps for a time set by
 * the scroll bar and posts the round number back to the UI. The UI thread and the worker share
 * running, turn, the selected indices and the buffer. town and ultimategraph must point at valid
 * native memory before the first start, and both are released when the form closes.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace BARGAME
{
	public partial class Form2 : Form
	{
		public unsafe delegate void SetTextDelegate(string text);

		public int numbars;

		public unsafe Town* town;

		public int sleepytime;

		public int selectedindex1;

		public int selectedindex2;

		/// <summary>
		/// Nonzero while the worker should keep looping. The worker checks it once per round.
		/// </summary>
		public int running;

		/// <summary>
		/// Offsets 0–99, 100–199, 200–299, 300–399 and 400–499 hold the last 100 rounds of bars
		/// won, winners, average score, best score and deaths. From offset 500 on, it holds one
		/// running win total per bar, numbars long.
		/// </summary>
		public unsafe double* ultimategraph;

		public unsafe pass_graph* currentStats;

		public int turn;

		public Thread backendthread;

		private object worker = new object();

		private System.Windows.Forms.Label label3;

		private System.Windows.Forms.Label label4;

		private System.Windows.Forms.TextBox textBox1;

		private System.Windows.Forms.Label label5;

		private Button button2;

		private Label label2;

		private Label label1;

		private ComboBox comboBox2;

		private ComboBox comboBox1;

		private HScrollBar hScrollBar1;

		private HelpProvider helpProvider1;

		private PictureBox pictureBox2;

		private PictureBox pictureBox1;

		private IContainer components;

		public Form2()
		{
			// If InitializeComponent throws, the form is disposed before the exception leaves the
			// constructor.
			bool flag = false;
			try
			{
				InitializeComponent();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		private unsafe void runner(double* data)
		{
			int num = selectedindex1;
			// Indices are shifted down by one, so item 0, (N/A), becomes -1 and matches no case;
			// for example, index 3 becomes 2 and calls avgstratscores. The last argument, 0 or 1,
			// tells the routine which of the two graphs it serves.
			num--;
			switch (num)
			{
				case 0:
					winningbars(data, 100, 0);
					break;
				case 1:
					winners(data, 100, 0);
					break;
				case 2:
					avgstratscores(data, 100, 0);
					break;
				case 3:
					beststrat(data, 100, 0);
					break;
				case 4:
					// Wins per Bar is given numbars as its count instead of the 100-round window.
					bardist(data, numbars, 0);
					break;
				case 5:
					numdeaths(data, 100, 0);
					break;
			}
			num = selectedindex2;
			num--;
			switch (num)
			{
				case 0:
					winningbars(data, 100, 1);
					break;
				case 1:
					winners(data, 100, 1);
					break;
				case 2:
					avgstratscores(data, 100, 1);
					break;
				case 3:
					beststrat(data, 100, 1);
					break;
				case 4:
					bardist(data, numbars, 1);
					break;
				case 5:
					numdeaths(data, 100, 1);
					break;
			}
		}

		private void DisposeComponents()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		private void InitializeComponent()
		{
			object[] array = null;
			this.button2 = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)this.pictureBox2).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
			base.SuspendLayout();
			this.button2.Font = new System.Drawing.Font("Arial", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
			System.Drawing.Color foreColor = System.Drawing.Color.Red;
			this.button2.ForeColor = foreColor;
			System.Drawing.Point location = new System.Drawing.Point(14, 9);
			this.button2.Location = location;
			this.button2.Name = "button2";
			System.Drawing.Size size = new System.Drawing.Size(186, 42);
			this.button2.Size = size;
			this.button2.TabIndex = 18;
			this.button2.Text = "Start simulation";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			System.Drawing.Point location2 = new System.Drawing.Point(431, 585);
			this.label2.Location = location2;
			this.label2.Name = "label2";
			System.Drawing.Size size2 = new System.Drawing.Size(151, 20);
			this.label2.Size = size2;
			this.label2.TabIndex = 16;
			this.label2.Text = "Speed Per Round";
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
			System.Drawing.Point location3 = new System.Drawing.Point(463, 27);
			this.label1.Location = location3;
			this.label1.Name = "label1";
			System.Drawing.Size size3 = new System.Drawing.Size(77, 24);
			this.label1.Size = size3;
			this.label1.TabIndex = 15;
			this.label1.Text = "Graphs";
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.FormattingEnabled = true;
			object[] items = new object[7]
			{
				"(N/A)",
				"Number of Bars that Won",
				"Number of Winners",
				"Average Score of All Strategies",
				"Best Strategy's Score",
				"Wins per Bar",
				"Number of Deaths"
			};
			this.comboBox2.Items.AddRange(items);
			System.Drawing.Point location4 = new System.Drawing.Point(516, 62);
			this.comboBox2.Location = location4;
			this.comboBox2.Name = "comboBox2";
			System.Drawing.Size size4 = new System.Drawing.Size(480, 21);
			this.comboBox2.Size = size4;
			this.comboBox2.TabIndex = 14;
			this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.ComboBox2_SelectedIndexChanged);
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.FormattingEnabled = true;
			array = new object[7]
			{
				"(N/A)",
				"Number of Bars that Won",
				"Number of Winners",
				"Average Score of All Strategies",
				"Best Strategy's Score",
				"Wins per Bar",
				"Number of Deaths"
			};
			this.comboBox1.Items.AddRange(array);
			System.Drawing.Point location5 = new System.Drawing.Point(14, 62);
			this.comboBox1.Location = location5;
			this.comboBox1.Name = "comboBox1";
			System.Drawing.Size size5 = new System.Drawing.Size(480, 21);
			this.comboBox1.Size = size5;
			this.comboBox1.TabIndex = 13;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.ComboBox1_SelectedIndexChanged);
			System.Drawing.Point location6 = new System.Drawing.Point(14, 605);
			this.hScrollBar1.Location = location6;
			this.hScrollBar1.Name = "hScrollBar1";
			System.Drawing.Size size6 = new System.Drawing.Size(985, 32);
			this.hScrollBar1.Size = size6;
			this.hScrollBar1.TabIndex = 12;
			this.hScrollBar1.Value = 91;
			this.helpProvider1.HelpNamespace = "C:\\Users\\Caltavel\\Documents\\Visual Studio 2010\\Projects\\BARGAME\\BARGAMEhelp.CHM";
			this.pictureBox2.ImageLocation = "";
			System.Drawing.Point location7 = new System.Drawing.Point(14, 89);
			this.pictureBox2.Location = location7;
			this.pictureBox2.Name = "pictureBox2";
			System.Drawing.Size size7 = new System.Drawing.Size(480, 480);
			this.pictureBox2.Size = size7;
			this.pictureBox2.TabIndex = 20;
			this.pictureBox2.TabStop = false;
			this.pictureBox1.ImageLocation = "";
			System.Drawing.Point location8 = new System.Drawing.Point(516, 89);
			this.pictureBox1.Location = location8;
			this.pictureBox1.Name = "pictureBox1";
			System.Drawing.Size size8 = new System.Drawing.Size(480, 480);
			this.pictureBox1.Size = size8;
			this.pictureBox1.TabIndex = 21;
			this.pictureBox1.TabStop = false;
			this.label3.AutoSize = true;
			System.Drawing.Point location9 = new System.Drawing.Point(963, 589);
			this.label3.Location = location9;
			this.label3.Name = "label3";
			System.Drawing.Size size9 = new System.Drawing.Size(36, 13);
			this.label3.Size = size9;
			this.label3.TabIndex = 22;
			this.label3.Text = "Faster";
			this.label4.AutoSize = true;
			System.Drawing.Point location10 = new System.Drawing.Point(14, 589);
			this.label4.Location = location10;
			this.label4.Name = "label4";
			System.Drawing.Size size10 = new System.Drawing.Size(39, 13);
			this.label4.Size = size10;
			this.label4.TabIndex = 23;
			this.label4.Text = "Slower";
			this.textBox1.Enabled = false;
			System.Drawing.Point location11 = new System.Drawing.Point(762, 31);
			this.textBox1.Location = location11;
			this.textBox1.Name = "textBox1";
			System.Drawing.Size size11 = new System.Drawing.Size(100, 20);
			this.textBox1.Size = size11;
			this.textBox1.TabIndex = 25;
			this.label5.AutoSize = true;
			System.Drawing.Point location12 = new System.Drawing.Point(704, 34);
			this.label5.Location = location12;
			this.label5.Name = "label5";
			System.Drawing.Size size12 = new System.Drawing.Size(52, 13);
			this.label5.Size = size12;
			this.label5.TabIndex = 26;
			this.label5.Text = "Round #:";
			System.Drawing.SizeF autoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleDimensions = autoScaleDimensions;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			System.Drawing.Size clientSize = new System.Drawing.Size(1008, 646);
			base.ClientSize = clientSize;
			base.Controls.Add(this.label5);
			base.Controls.Add(this.textBox1);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.pictureBox2);
			base.Controls.Add(this.button2);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.comboBox2);
			base.Controls.Add(this.comboBox1);
			base.Controls.Add(this.hScrollBar1);
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			base.Name = "Form2";
			this.helpProvider1.SetShowHelp(this, true);
			this.Text = "B.A.R.G.A.M.E.";
			base.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form2_FormClosed);
			((System.ComponentModel.ISupportInitialize)this.pictureBox2).EndInit();
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void button2_Click(object sender, EventArgs e)
		{
			if (this.button2.Text == "Start simulation")
			{
				this.button2.Text = "Pause simulation";
				this.running = 1;
				this.sleepytime = (100 - this.hScrollBar1.Value) * 10;
				this.selectedindex1 = this.comboBox1.SelectedIndex;
				this.selectedindex2 = this.comboBox2.SelectedIndex;
				this.backendthread = new Thread(new ThreadStart(this.ThreadProcSafe));
				this.backendthread.Start();
				return;
			}
			this.button2.Text = "Start simulation";
			// Clearing running ends the worker loop after its current round; turn and the graph data
			// stay, so starting again carries on from there.
			this.running = 0;
		}

		private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.selectedindex1 = this.comboBox1.SelectedIndex;
		}

		private void ComboBox2_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.selectedindex2 = this.comboBox2.SelectedIndex;
		}

		private unsafe void Form2_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Stops the worker loop and lets its last round, which may still Invoke on this form,
			// finish before the town and graph buffer are released.
			this.running = 0;
			// Joins in 10 ms slices and pumps messages between them, so an Invoke from SetText can
			// still be served and the wait cannot block forever. backendthread is null if the
			// simulation was never started.
			while (this.backendthread != null && !this.backendthread.Join(10))
			{
				Application.DoEvents();
			}
			if (this.town != null)
			{
				Module1.deletetown(this.town, 1u);
			}
			Module1.deletegraph(this.ultimategraph);
		}

		private unsafe void ThreadProcSafe()
		{
			// Runs off the UI thread; the round number goes through SetText because the text box
			// may only be changed on the thread that owns it. A worker started again before the last
			// one ends waits here for it, so that rounds never run on two threads at once.
			Monitor.Enter(this.worker);
			while (this.running != 0)
			{
				this.currentStats = Module1.playround(this.town);
				int i = 0;
				while (i < this.numbars)
				{
					// Per-bar wins accumulate over every round and are never shifted.
					this.ultimategraph[i + 500] += this.currentStats->won[i];
					i++;
				}
				if (this.turn < 100)
				{
					this.ultimategraph[this.turn] = this.currentStats->numwon;
					this.ultimategraph[this.turn + 100] = this.currentStats->numwinners;
					this.ultimategraph[this.turn + 200] = this.currentStats->avgscore;
					this.ultimategraph[this.turn + 300] = this.currentStats->bestscore;
					this.ultimategraph[this.turn + 400] = this.currentStats->numdeaths;
				}
				else
				{
					int j = 0;
					// After 100 rounds, each series shifts left by one and the newest value takes
					// its last slot; for example, at turn 150 the slots hold turns 51–150.
					while (j < 99)
					{
						this.ultimategraph[j] = this.ultimategraph[j + 1];
						this.ultimategraph[j + 100] = this.ultimategraph[j + 101];
						this.ultimategraph[j + 200] = this.ultimategraph[j + 201];
						this.ultimategraph[j + 300] = this.ultimategraph[j + 301];
						this.ultimategraph[j + 400] = this.ultimategraph[j + 401];
						j++;
					}
					this.ultimategraph[99] = this.currentStats->numwon;
					this.ultimategraph[199] = this.currentStats->numwinners;
					this.ultimategraph[299] = this.currentStats->avgscore;
					this.ultimategraph[399] = this.currentStats->bestscore;
					this.ultimategraph[499] = this.currentStats->numdeaths;
				}
				this.runner(this.ultimategraph);
				// With the default Maximum of 100 and LargeChange of 10, the scroll bar reaches at
				// most 91. A value of 91 gives no pause, and 0 gives 910 ms.
				this.sleepytime = (91 - this.hScrollBar1.Value) * 10;
				Thread.Sleep(this.sleepytime);
				// The turn is shown before it is incremented, so the first round shows 0.
				this.SetText(Convert.ToString(this.turn));
				this.turn++;
			}
			Monitor.Exit(this.worker);
		}

		private void SetText(string text)
		{
			object[] array = null;
			Form2.SetTextDelegate setTextDelegate = null;
			// On the worker thread, Invoke re-enters this method on the UI thread and blocks until
			// the text is set.
			if (this.textBox1.InvokeRequired)
			{
				setTextDelegate = new Form2.SetTextDelegate(this.SetText);
				array = new object[1]
				{
					text
				};
				this.Invoke(setTextDelegate, array);
				return;
			}
			this.textBox1.Text = text;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Releases the designer's component container, then the base form, even if releasing
			// the container throws.
			if (disposing)
			{
				try
				{
					this.DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			base.Dispose(false);
		}
	}
}
