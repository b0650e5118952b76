using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BARGAME
{
	public static class Program
	{
		// A town of 3 bars and 100 people, and the graph buffer of 500 + numbars doubles, all zero.
		public static unsafe Form2 makeform()
		{
			Form2 form = new Form2();
			form.numbars = 3;
			form.town = Module1.maketown(form.numbars, 100);
			form.ultimategraph = (double*)Marshal.AllocHGlobal((500 + form.numbars) * sizeof(double));
			for (int i = 0; i < 500 + form.numbars; i++)
			{
				form.ultimategraph[i] = 0;
			}
			return form;
		}

		[STAThread]
		public static void Main()
		{
			Application.Run(makeform());
		}
	}
}
