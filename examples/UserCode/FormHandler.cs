using System;
using System.Windows.Forms;

namespace UserCode
{
	/// <summary>The event handler instance that the example's form description names.</summary>
	public class FormHandler
	{
		public void nameLeft(object sender, EventArgs e)
		{
			Console.WriteLine("FormHandler.nameLeft: " + ((Control)sender).Text);
		}
	}
}
