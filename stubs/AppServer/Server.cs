// Stand-in for the application server (not the real one): an in-memory IPDMeta holding the model
// (classes, typed attributes, relations, enums, ergnames, strings) and the objects.
using System;
using System.Collections.Generic;
using System.Linq;
using de.talviza.pd.janusServerProxy;

namespace AppServer
{
	public class AttributeDef
	{
		public string Name, Type, Ergname;
		public TypeId TypeId;
		public TypeFlag Flags;
	}

	public class RelationDef
	{
		public string Role, InverseRole;
		public int TargetClassId;
	}

	public class ClassDef
	{
		public int Id;
		public string Name;
		public ClassDef Super;
		public bool Abstract;
		public string Ergname;
		public readonly List<AttributeDef> Attributes = new List<AttributeDef>();
		public readonly List<RelationDef> Relations = new List<RelationDef>();
		public readonly List<string> Operations = new List<string>();

		public AttributeDef Attribute(string name)
		{
			AttributeDef a = Attributes.FirstOrDefault(x => x.Name == name);
			return a != null || Super == null ? a : Super.Attribute(name);
		}

		public RelationDef Relation(string role)
		{
			RelationDef r = Relations.FirstOrDefault(x => x.Role == role);
			return r != null || Super == null ? r : Super.Relation(role);
		}

		public IEnumerable<AttributeDef> AllAttributes()
		{
			return Super == null ? Attributes : Super.AllAttributes().Concat(Attributes);
		}

		public bool IsA(ClassDef c)
		{
			return c == this || (Super != null && Super.IsA(c));
		}
	}

	public class Server : IPDMeta
	{
		public const int ErrMandatory = 1, ErrLocked = 2, ErrPermission = 3, ErrUnknown = 4;

		public string ModelName = "model";
		public readonly Dictionary<int, ClassDef> Classes = new Dictionary<int, ClassDef>();
		public readonly Dictionary<string, Tuple<string[], int[], int[]>> Enums = new Dictionary<string, Tuple<string[], int[], int[]>>();
		public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
		public readonly Dictionary<int, string> DotNetClasses = new Dictionary<int, string>();
		public readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string> {
			{ ErrMandatory, "A mandatory attribute is empty." },
			{ ErrLocked, "The object is locked." },
			{ ErrPermission, "Permission denied." },
			{ ErrUnknown, "Unknown object or name." } };
		internal readonly Dictionary<string, PDObjectImpl> objects = new Dictionary<string, PDObjectImpl>();
		internal readonly Dictionary<string, int> locks = new Dictionary<string, int>();
		internal int nextOid = 1, nextLockGroup = 1;
		private readonly PDClassImpl pdClass;

		public int LockCount { get { return locks.Count; } }

		public Server()
		{
			pdClass = new PDClassImpl(this);
		}

		public ClassDef AddClass(int id, string name, string superName = null, string ergname = null)
		{
			ClassDef c = new ClassDef { Id = id, Name = name, Ergname = ergname ?? name };
			if (superName != null)
				c.Super = Classes[getId(superName)];
			Classes[id] = c;
			return c;
		}

		public void AddAttribute(ClassDef c, string name, string type, TypeId typeId, string ergname, TypeFlag flags = 0)
		{
			c.Attributes.Add(new AttributeDef { Name = name, Type = type, TypeId = typeId, Ergname = ergname, Flags = flags });
		}

		/// <summary>A relation from a to b under role, and back under inverseRole.</summary>
		public void AddRelation(ClassDef a, string role, ClassDef b, string inverseRole)
		{
			a.Relations.Add(new RelationDef { Role = role, InverseRole = inverseRole, TargetClassId = b.Id });
			b.Relations.Add(new RelationDef { Role = inverseRole, InverseRole = role, TargetClassId = a.Id });
		}

		public void AddEnum(string name, params string[] values)
		{
			Enums[name] = Tuple.Create(values, Enumerable.Range(1, values.Length).ToArray(), values.Select(v => 1).ToArray());
		}

		/// <summary>Creates a committed object of the class with the given attribute values.</summary>
		public PDObjectImpl Create(ClientInfoImpl client, string className, params string[] nameValues)
		{
			PDObjectImpl o = new PDObjectImpl(this, Classes[getId(className)], client, null);
			for (int i = 0; i + 1 < nameValues.Length; i += 2)
				o.attributes[nameValues[i]] = nameValues[i + 1];
			objects[o.oid] = o;
			return o;
		}

		internal ClassDef ClassOf(int classId)
		{
			ClassDef c;
			if (!Classes.TryGetValue(classId, out c))
				throw new ArgumentException("unknown class id " + classId);
			return c;
		}

		public string getModel() { return ModelName; }
		public IPDClass getPDClass() { return pdClass; }

		public string[] getClasses(bool abstractClasses)
		{
			return Classes.Values.Where(c => abstractClasses || !c.Abstract).Select(c => c.Name).ToArray();
		}

		public string getClass(int classId) { return ClassOf(classId).Name; }

		public int getId(string classname)
		{
			ClassDef c = Classes.Values.FirstOrDefault(x => x.Name == classname);
			return c == null ? -1 : c.Id;
		}

		public string[] getAssocs(int classId)
		{
			List<string> roles = new List<string>();
			for (ClassDef c = ClassOf(classId); c != null; c = c.Super)
				roles.InsertRange(0, c.Relations.Select(r => r.Role));
			return roles.ToArray();
		}

		public int getAssocClass(int classId, string relationRole, bool target)
		{
			RelationDef r = ClassOf(classId).Relation(relationRole);
			return r == null ? -1 : target ? r.TargetClassId : classId;
		}

		public string getInverseRelation(int classId, string relationRole)
		{
			RelationDef r = ClassOf(classId).Relation(relationRole);
			return r == null ? null : r.InverseRole;
		}

		public string[] getAttributes(int classId, int flags)
		{
			return ClassOf(classId).AllAttributes().Where(a => flags == 0 || ((int)a.Flags & flags) != 0).Select(a => a.Name).ToArray();
		}

		public string[] getOperations(int classId) { return ClassOf(classId).Operations.ToArray(); }

		public string errorMessage(int errorCode)
		{
			string s;
			return ErrorMessages.TryGetValue(errorCode, out s) ? s : "";
		}

		/// <summary>The display name of the class (element "") or of one of its attributes; lang is not told apart.</summary>
		public string getErgname(int classId, string element, int lang)
		{
			ClassDef c = ClassOf(classId);
			if (string.IsNullOrEmpty(element))
				return c.Ergname;
			AttributeDef a = c.Attribute(element);
			return a == null ? element : a.Ergname;
		}

		public string getString(string textId)
		{
			string s;
			return Strings.TryGetValue(textId, out s) ? s : textId;
		}

		public TypeId getTypeId(int classId, string attribute, out TypeFlag flags)
		{
			AttributeDef a = ClassOf(classId).Attribute(attribute);
			flags = a == null ? 0 : a.Flags;
			return a == null ? TypeId.None : a.TypeId;
		}

		public string getType(int classId, string attribute)
		{
			AttributeDef a = ClassOf(classId).Attribute(attribute);
			return a == null ? null : a.Type;
		}

		public bool getDotNetClassForJanusClass(int idJanusClass, out string dotNetClass)
		{
			return DotNetClasses.TryGetValue(idJanusClass, out dotNetClass);
		}
	}
}
