using System;
using System.IO;
using de.talviza.gui.dataSpecifier;

namespace Example
{
	/// <summary>The client application's part for 002: opens the data description editor on the example's model.</summary>
	public static class SpecHost
	{
		/// <summary>D1-D3: with a description file the editor loads it, otherwise it starts from the root tag "export".</summary>
		public static bool Run(Language language, string descriptionFile)
		{
			string modelXml = File.ReadAllText(Path.Combine(ControlHost.ApplicationPath, "model.xml"));
			string descriptionXml, objectSpecs;
			bool ok = new DataDescriptionEditorAccess().show(modelXml, descriptionFile == null ? "export" : "", descriptionFile,
				language, new string[] { "example.Person" }, null, null, out descriptionXml, out objectSpecs);
			Console.WriteLine(ok ? descriptionXml + "\nobject specs: " + objectSpecs : "cancelled");
			return ok;
		}
	}
}
