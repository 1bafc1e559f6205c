/*
 * Tree node that stands for all attributes of a class; it holds no state and supplies only its
 * display text.
 */
namespace de.talviza.gui.dataSpecifier
{
	/// <summary>
	/// Description of all Attributes.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class AllAttributesDescription : AbstractDescription
	{
		public AllAttributesDescription()
		{
		}

		public override void Dispose()
		{
		}

		public override string ToString()
		{
			return "All Attributes";
		}
	}
}
