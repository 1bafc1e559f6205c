using System;

namespace de.talviza.gui.dataGrid
{
	/// <summary>
	/// An item of the drop-down list reference column: shows the text; two references to the same
	/// object (oid) are equal.
	/// </summary>
	public class JanusObjectReference
	{
		private string oid;
		private string text;

		public JanusObjectReference(string oid, string text)
		{
			this.oid = oid;
			this.text = text;
		}

		public string Oid
		{
			get { return oid; }
		}

		public override string ToString()
		{
			return text;
		}

		public override bool Equals(object obj)
		{
			JanusObjectReference other = obj as JanusObjectReference;
			return other != null && other.oid == oid;
		}

		public override int GetHashCode()
		{
			return oid == null ? 0 : oid.GetHashCode();
		}
	}
}
