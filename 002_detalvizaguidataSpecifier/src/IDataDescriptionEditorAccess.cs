/*
 * COM-visible entry contract: show takes model XML, description paths, a Language and id arrays,
 * returning a bool plus two out strings; Language picks the uk or de string table.
 */
using System;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataSpecifier
{
	[
	ComVisible(true)
	]
	public interface IDataDescriptionEditorAccess
	{
		void setHelpFile(string sHelpFile); 

		bool show(String modelXml,
			String descriptionRoot, 
			String descriptionFile, 
			Language lang, 
			String[] openedClasses,
			String[] descriptionObjectsToCreate,
			String[] descriptionObjectIds,
			out String descriptionXml,
			out String objectSpecs);
		

	}

	[
	ComVisible(true)
	]
	public enum Language
	{
		uk, de
	}
}
