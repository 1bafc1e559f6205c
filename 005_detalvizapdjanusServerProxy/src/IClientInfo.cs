/*
 * COM interface, based on IUnknown, through which the backend exposes one client connection: its
 * id, its user object, and permission checks for running operations, creating and deleting
 * objects, and reaching attributes and relations.
 */
using System;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	/**
	 * COM- und .NET-spezifisch, Interface für COM-Access
	 * auf eine Verbindung.
	 */
	[Guid("BCFDE452-BB80-43D9-9FA4-EB9DCC7E2B9E")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IClientInfo {
		int getClientId();
		IPDObject getUserObject();
		bool getExecPermission(int classId, string opName, IPDObject obj);
		bool getCreatePermission(int classId);
		bool getDelPermission(int classId, IPDObject obj);
		AttributeAccessRightsT getAttrPermission(int classId, string attrName, IPDObject obj);
		RelationAccessRightsT getRelPermission(int classId, string relName, IPDObject obj);
	}
}
