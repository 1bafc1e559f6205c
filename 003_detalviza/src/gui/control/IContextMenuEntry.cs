namespace de.talviza.gui.control
{
	/// <summary>
	/// Daten eines Einträges im Kontextmenü des Controls.
	/// </summary>
	public interface IContextMenuEntry
	{
		/// <summary>
		/// It has the same int type as the id taken by handleJanusContextMenuEntrySelected.
		/// </summary>
		int EntryId { get; }
		string Text { get; }
	}
}
