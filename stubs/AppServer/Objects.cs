// Stand-in for the application server (not the real one): objects with OIDs, attributes, links and
// transaction copies, iterators, and the client's permissions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using de.talviza.pd.janusServerProxy;

namespace AppServer
{
	public class PDObjectImpl : IPDObject
	{
		private readonly Server server;
		internal readonly ClassDef cls;
		internal readonly string oid;
		internal IClientInfo client;
		internal PDObjectImpl real;
		internal bool isTransObj, isNewTransObj;
		internal Dictionary<string, string> attributes = new Dictionary<string, string>();
		internal Dictionary<string, List<PDObjectImpl>> links = new Dictionary<string, List<PDObjectImpl>>();

		internal PDObjectImpl(Server server, ClassDef cls, IClientInfo client, string oid)
		{
			this.server = server;
			this.cls = cls;
			this.client = client;
			this.oid = oid ?? cls.Id + ":" + server.nextOid++;
		}

		/// <summary>A transaction copy of real: its own attributes and links until it is committed.</summary>
		internal PDObjectImpl TransactionCopy(IClientInfo client)
		{
			PDObjectImpl t = new PDObjectImpl(server, cls, client, oid);
			t.real = this;
			t.isTransObj = true;
			t.attributes = new Dictionary<string, string>(attributes);
			t.links = links.ToDictionary(l => l.Key, l => new List<PDObjectImpl>(l.Value));
			return t;
		}

		private RelationDef Relation(string roleName)
		{
			RelationDef r = cls.Relation(roleName);
			if (r == null)
				throw new ArgumentException("unknown role " + roleName + " of " + cls.Name);
			return r;
		}

		internal List<PDObjectImpl> Links(string roleName)
		{
			Relation(roleName);
			List<PDObjectImpl> l;
			if (!links.TryGetValue(roleName, out l))
				links[roleName] = l = new List<PDObjectImpl>();
			return l;
		}

		public string getOID() { return oid; }
		public int getId() { return cls.Id; }
		public IClientInfo getClientInfo() { return client; }
		public bool isTrans() { return isTransObj; }
		public bool isNewTrans() { return isNewTransObj; }
		public IPDObject getRealObject() { return real; }

		public string getAttribute(string attrName)
		{
			if (cls.Attribute(attrName) == null)
				throw new ArgumentException("unknown attribute " + attrName + " of " + cls.Name);
			string v;
			return attributes.TryGetValue(attrName, out v) ? v : "";
		}

		public void setAttribute(string attrName, string attrValue)
		{
			if (cls.Attribute(attrName) == null)
				throw new ArgumentException("unknown attribute " + attrName + " of " + cls.Name);
			if (client != null && (client.getAttrPermission(cls.Id, attrName, this) & AttributeAccessRightsT.Write) == 0)
				throw new UnauthorizedAccessException(server.errorMessage(Server.ErrPermission));
			attributes[attrName] = attrValue;
		}

		public IPDObject getFirstLink(string relationRole)
		{
			return Links(relationRole).FirstOrDefault();
		}

		/// <summary>Links both ends; on a transaction copy only the copy's end until it is committed.</summary>
		public int connect(string roleName, IPDObject obj, int lockId)
		{
			PDObjectImpl other = (PDObjectImpl)obj;
			if (!Links(roleName).Contains(other))
				Links(roleName).Add(other);
			if (!isTransObj && !other.Links(Relation(roleName).InverseRole).Contains(this))
				other.Links(Relation(roleName).InverseRole).Add(this);
			return 0;
		}

		public int disconnect(string roleName, IPDObject obj, int lockId)
		{
			PDObjectImpl other = (PDObjectImpl)obj;
			if (!Links(roleName).Remove(other))
				return Server.ErrUnknown;
			if (!isTransObj)
				other.Links(Relation(roleName).InverseRole).Remove(this);
			return 0;
		}

		public bool isConnected(string roleName, IPDObject obj)
		{
			return Links(roleName).Contains((PDObjectImpl)obj);
		}

		public int countObjects1(string roleName, string selection)
		{
			return Select(Links(roleName), selection, null).Count;
		}

		public IPDIterator createIterator1(string roleName, string selection, string sort)
		{
			return new PDIteratorImpl(Select(Links(roleName), selection, sort));
		}

		/// <summary>Only an empty selection is understood; sort is an attribute name, "-" before it sorts downwards.</summary>
		internal static List<PDObjectImpl> Select(IEnumerable<PDObjectImpl> objects, string selection, string sort)
		{
			if (!string.IsNullOrEmpty(selection))
				throw new NotSupportedException("selection " + selection);
			List<PDObjectImpl> list = objects.ToList();
			if (!string.IsNullOrEmpty(sort)) {
				bool down = sort[0] == '-';
				string attr = sort.TrimStart('+', '-');
				list = list.OrderBy(o => o.getAttribute(attr), Comparer<string>.Create(CompareValues)).ToList();
				if (down)
					list.Reverse();
			}
			return list;
		}

		private static int CompareValues(string a, string b)
		{
			double x, y;
			if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				return x.CompareTo(y);
			return string.CompareOrdinal(a, b);
		}

		/// <summary>The first mandatory attribute left empty gives ErrMandatory.</summary>
		public int checkConstraints(IPDObject obj)
		{
			PDObjectImpl o = (PDObjectImpl)(obj ?? this);
			foreach (AttributeDef a in o.cls.AllAttributes())
				if ((a.Flags & TypeFlag.Mandatory) != 0 && o.getAttribute(a.Name) == "")
					return Server.ErrMandatory;
			return 0;
		}

		public int checkConstraintsAndCommit(IPDObject realObj, bool createObj)
		{
			int error = checkConstraints(this);
			if (error != 0)
				return error;
			if (isNewTransObj) {
				PDObjectImpl created = new PDObjectImpl(server, cls, client, oid);
				server.objects[oid] = created;
				real = created;
				isNewTransObj = false;
			}
			commitTransaction(realObj ?? real);
			return 0;
		}

		/// <summary>Writes the copy's attributes and links back to the real object, both ends of each link.</summary>
		public void commitTransaction(IPDObject realObj)
		{
			PDObjectImpl r = (PDObjectImpl)realObj;
			r.attributes = new Dictionary<string, string>(attributes);
			foreach (KeyValuePair<string, List<PDObjectImpl>> l in links) {
				List<PDObjectImpl> old = r.Links(l.Key);
				foreach (PDObjectImpl o in old.Except(l.Value).ToList())
					r.disconnect(l.Key, o, -1);
				foreach (PDObjectImpl o in l.Value.Except(old).ToList())
					r.connect(l.Key, o, -1);
			}
		}

		internal void Unlink()
		{
			foreach (KeyValuePair<string, List<PDObjectImpl>> l in links)
				foreach (PDObjectImpl o in l.Value.ToList())
					disconnect(l.Key, o, -1);
		}

		public int callOperation1(string opName, bool async) { throw new NotSupportedException(); }
		public int callOperation2(string opName, string[] inParams, out string[] outParams, bool async) { throw new NotSupportedException(); }
		public int callOperation3(string opName, string[] inParams, out string[] outParams, IPDObject[] inObjects, out IPDObject[] outObjects, bool async) { throw new NotSupportedException(); }
		public void sync() { throw new NotSupportedException(); }
		public IPDObject getTransObject() { throw new NotSupportedException(); }
		public int countObjects2(string roleName, string selection, IPDObject thisObj) { throw new NotSupportedException(); }
		public void detach() { throw new NotSupportedException(); }
		public void startTransaction(IPDObject realObj, int lockId) { throw new NotSupportedException(); }
		public IPDIterator createIterator2(string roleName, IPDObject patternObj, string sort) { throw new NotSupportedException(); }
		public IPDIterator createIterator3(string roleName, string selection, string sort, IPDObject thisObj) { throw new NotSupportedException(); }
	}

	public class PDIteratorImpl : IPDIterator
	{
		private readonly List<PDObjectImpl> list;
		private int pos = -1;

		internal PDIteratorImpl(List<PDObjectImpl> list) { this.list = list; }

		private IPDObject At(int i)
		{
			pos = Math.Max(-1, Math.Min(i, list.Count));
			return pos >= 0 && pos < list.Count ? list[pos] : null;
		}

		public int size() { return list.Count; }
		public IPDObject first() { return At(0); }
		public IPDObject next() { return At(pos + 1); }
		public IPDObject last() { return At(list.Count - 1); }
		public IPDObject prev() { return At(pos - 1); }
		public IPDObject peek() { return pos + 1 < list.Count ? list[pos + 1] : null; }
		public bool hasNext() { return pos + 1 < list.Count; }
		public bool hasPrev() { return pos > 0; }
	}

	/// <summary>A client's connection: everything is allowed but what is listed as read-only or denied.</summary>
	public class ClientInfoImpl : IClientInfo
	{
		private static int nextId = 1;
		public readonly int Id = nextId++;
		public IPDObject UserObject;
		public readonly HashSet<int> ReadOnlyClasses = new HashSet<int>();
		public readonly HashSet<string> ReadOnlyAttributes = new HashSet<string>();
		public readonly HashSet<string> DeniedOperations = new HashSet<string>();

		public int getClientId() { return Id; }
		public IPDObject getUserObject() { return UserObject; }
		public bool getExecPermission(int classId, string opName, IPDObject obj) { return !DeniedOperations.Contains(opName); }
		public bool getCreatePermission(int classId) { return !ReadOnlyClasses.Contains(classId); }
		public bool getDelPermission(int classId, IPDObject obj) { return !ReadOnlyClasses.Contains(classId); }

		public AttributeAccessRightsT getAttrPermission(int classId, string attrName, IPDObject obj)
		{
			if (ReadOnlyClasses.Contains(classId) || ReadOnlyAttributes.Contains(attrName))
				return AttributeAccessRightsT.Read;
			return AttributeAccessRightsT.Read | AttributeAccessRightsT.Write | AttributeAccessRightsT.NewWrite;
		}

		public RelationAccessRightsT getRelPermission(int classId, string relName, IPDObject obj)
		{
			if (ReadOnlyClasses.Contains(classId))
				return RelationAccessRightsT.Traverse;
			return RelationAccessRightsT.Traverse | RelationAccessRightsT.Remove | RelationAccessRightsT.Insert
				| RelationAccessRightsT.NewInsert | RelationAccessRightsT.Order;
		}
	}
}
