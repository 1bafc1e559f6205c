namespace de.talviza.gui
{
	/// <summary>
    /// Instanzen von ObjectBoundControl dienen als Abstrakte Basisklasse für Steuerelemente die an PD-Objekte gebunden sind.
	/// </summary>
	public abstract class ObjectBoundControl:JControl
	{
		protected ObjectBoundControl(JContainer parent):base(parent)
		{
		}
	}
}
