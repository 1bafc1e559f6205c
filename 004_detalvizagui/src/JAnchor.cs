using System;

namespace de.talviza.gui
{
	/// <summary>
	/// Die Seiten an denen ein Steuerelement verankert wird.
	/// </summary>
	[Flags]
	public enum JAnchor
	{
		/// <summary>
		/// Powers of two so that sides can be combined with bitwise OR; zero means no anchor was
		/// given.
		/// </summary>
		Left=1,
		Top=2,
		Right=4,
		Bottom=8
	}
}
