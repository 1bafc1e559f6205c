/*
 * COM interface to repository metadata: the model name, class names and ids, associations,
 * attributes, operations, error and localized texts, type information and the class-level
 * IPDClass. PDMeta wraps it, and getDotNetClassForJanusClass decides which user wrapper class
 * PDClass creates.
 */
using System;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	[Guid("255B2A8C-2CB3-4A6F-991A-3E11A17FC571")]
	public interface IPDMeta {
		string getModel();
		IPDClass getPDClass();
		string[] getClasses(bool abstractClasses);
		string getClass(int classId);
		int getId(string classname);
		string[] getAssocs(int classId);
		int getAssocClass(int classId, string relationRole, bool target);
		string getInverseRelation(int classId, string relationRole);
		string[] getAttributes(int classId, int flags);
		string[] getOperations(int classId);
		string errorMessage(int errorCode);
		string getErgname(int classId, string element, int lang);		
		string getString(string textId);
		TypeId getTypeId(int classId, string attribute, out TypeFlag flags);
		string getType(int classId, string attribute);
		bool getDotNetClassForJanusClass(int idJanusClass, out string dotNetClass);
	}

}
