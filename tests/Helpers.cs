using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Tests
{
	internal static class Helpers
	{
		/// <summary>What the action writes to the console.</summary>
		public static string ConsoleOutput(Action action)
		{
			TextWriter old = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try { action(); } finally { Console.SetOut(old); }
			return output.ToString();
		}

		/// <summary>Every control below c, depth first.</summary>
		public static IEnumerable<Control> All(Control c)
		{
			return c.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
		}
	}
}
