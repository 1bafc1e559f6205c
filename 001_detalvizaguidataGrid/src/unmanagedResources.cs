namespace de.talviza.gui.dataGrid.unmanagedResources
{
	/// <summary>
	/// Holds the namespace that JanusDataGrid.cs imports; nothing in it is used.
	/// </summary>
	internal static class UnmanagedResources
	{
	}
}
