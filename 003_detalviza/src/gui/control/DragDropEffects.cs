namespace de.talviza.gui.control
{
	/// <summary>
	/// Differenzierte Angabe einer Drag-und-Drop-Operaton jtom C#-Codes
	/// </summary>
	public enum DragDropEffects
	{
		/// <summary>
		/// The numbering is this enum's own, so convert to other drag-drop flags by name rather
		/// than by number.
		/// </summary>
		Move = 0,		// (DROPEFFECT_MOVE )
		Copy = 1,		// (DROPEFFECT_COPY )
		Link = 2,		// (DROPEFFECT_LINK )
		None = 3		// (DROPEFFECT_NONE )
	}
}
