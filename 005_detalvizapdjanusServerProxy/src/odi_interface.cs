using System;

namespace de.talviza.pd.janusServerProxy
{
  public interface IPDObject
  {
    string getOID();
    int getId();
    string getAttribute(string attrName);
    void setAttribute(string attrName, string attrValue);
    IPDObject getFirstLink(string relationRole);
    int callOperation1(string opName, bool async);
    /// <summary>
    /// C# requires an implementation to assign outParams on every return path, including error
    /// returns.
    /// </summary>
    int callOperation2(string opName, string[] inParams, out string[] outParams, bool async);
    /// <summary>
    /// outParams and outObjects must both be assigned before the method returns, even when the int
    /// result reports a failure.
    /// </summary>
    int callOperation3(string opName, string[] inParams, out string[] outParams, IPDObject[] inObjects, out IPDObject[] outObjects, bool async);
    void sync();
    IPDObject getRealObject();
    IPDObject getTransObject();
    int connect(string roleName, IPDObject obj, int lockId);
    int disconnect(string roleName, IPDObject obj, int lockId);
    bool isConnected(string roleName, IPDObject obj);
    int countObjects1(string roleName, string selection);
    int countObjects2(string roleName, string selection, IPDObject thisObj);
    void startTransaction(IPDObject realObj, int lockId);
    void commitTransaction(IPDObject realObj);
    int checkConstraints(IPDObject obj);
    int checkConstraintsAndCommit(IPDObject realObj, bool createObj);
    bool isTrans();
    bool isNewTrans();
    void detach();
    IPDIterator createIterator1(string roleName, string selection, string sort);
    IPDIterator createIterator2(string roleName, IPDObject patternObj, string sort);
    IPDIterator createIterator3(string roleName, string selection, string sort, IPDObject thisObj);
    IClientInfo getClientInfo();
  }

  /// <summary>
  /// Each member is a distinct power of two, so rights combine with | and are tested with &amp;. A
  /// new member must take the next free bit, 32.
  /// </summary>
  [Flags]
  public enum RelationAccessRightsT
  {
    Traverse = 1,
    Remove = 2,
    Insert = 4,
    NewInsert = 8,
    Order = 16
  }

  /// <summary>
  /// Members take the implicit values 0 to 3 in declaration order, so reordering or inserting a
  /// member changes the number that every stored or exchanged lock mode stands for.
  /// </summary>
  public enum LockMode
  {
    LockDelete,
    LockRelation,
    LockAttribute,
    LockAll
  }

  /// <summary>
  /// None is pinned to 0, which is also default(TypeId). Int, Float and String follow as 1, 2 and 3
  /// by position, so new members belong at the end.
  /// </summary>
  public enum TypeId
  {
    None = 0,
    Int,
    Float,
    String,
  }

  /// <summary>
  /// Mandatory is bit 14 (16384). It is a single bit, so it can be OR'd with other flags and tested
  /// with &amp;.
  /// </summary>
  [Flags]
  public enum TypeFlag
  {
    Mandatory = 1 << 14,
  }

  public interface IPDClass
  {
    /// <summary>
    /// Unlike the IPDObject members, every class-level call takes the client explicitly, because
    /// there is no object here to carry it.
    /// </summary>
    IPDObject ptr(string sOid, IClientInfo cInfo);
    IPDObject getSingleton(int classId, IClientInfo cInfo);
    IPDObject newObject(int classId, out int errorCode, bool transObj, IClientInfo cInfo);
    int deleteObject(IPDObject obj, IClientInfo cInfo);
    int callOperation1(String opName, bool async, IClientInfo cInfo);
    int callOperation2(string opName, string[] inParams, out string[] outParams, bool async, IClientInfo cInfo);
    int callOperation3(string opName, string[] inParams, out string[] outParams, IPDObject[] inObjects, out IPDObject[] outObjects, bool async, IClientInfo cInfo);
    String getAttribute(string attrName, IClientInfo cInfo);
    void setAttribute(string attrName, string attrValue, IClientInfo cInfo);
    void commitAndDelete(IPDObject transObj, IPDObject realObj, IClientInfo cInfo);
    IPDObject newTransaction(IPDObject realObj, int lockGroup, IClientInfo cInfo);
    int newLockGroup();
    void removeLockGroup(int lockGroup);
    bool createLock(IPDObject realObj, LockMode lockMode, int lockGroup, IClientInfo cInfo);
    bool checkLock(IPDObject realObj, LockMode lockMode, int lockGroup);
    void removeLock(IPDObject realObj, int lockGroup);
    IPDIterator createIterator1(int classId, string selection, string sort, IClientInfo cInfo);
    IPDIterator createIterator2(int classId, IPDObject patternObj, string sort, IClientInfo cInfo);
    IPDIterator createIterator3(int classId, string selection, string sort, IPDObject thisObj, IClientInfo cInfo);
    int getGlobalEnumConst(string enumName, out string[] values, out int[] codes, out int[] activeFlags, IClientInfo cInfo);
  }

  public interface IPDMeta
  {
    String getModel();
    String[] getClasses(bool abstractClasses);
    String getClass(int classId);
    int getId(String classname);
    String[] getAssocs(int classId);
    int getAssocClass(int classId, String relationRole, bool target);
    String getInverseRelation(int classId, String relationRole);
    String[] getAttributes(int classId, int flags);
    String[] getOperations(int classId);
    String errorMessage(int errorCode);
    String getErgname(int classId, String element, int lang);
    String getString(String textId);
    /// <summary>
    /// Implementations must assign flags even when the result is None, because it is an out
    /// parameter.
    /// </summary>
    TypeId getTypeId(int classId, string attribute, out TypeFlag flags);
    String getType(int classId, string attribute);
    IPDClass getPDClass();
    /// <summary>
    /// The bool reports whether a mapping exists. dotNetClass must still be assigned when it
    /// returns false, so callers should read it only after true.
    /// </summary>
    bool getDotNetClassForJanusClass(int idJanusClass, out string dotNetClass);
  }

  public interface IPDIterator
  {
    IPDObject first();
    IPDObject next();
    IPDObject last();
    IPDObject prev();
    IPDObject peek();
    bool hasNext();
    bool hasPrev();
    int size();
  }

  public interface IJanusServerProxy
  {
    void init(IPDMeta pdMeta, IJanusServerProxyEventHandler eventHandler);
    void stop();
    void run();
  }

  public interface IJanusServerProxyEventHandler
  {
    IClientInfo registerClient();
    void unregisterClient(IClientInfo clientInfo);
  }

  public interface IJanusDotNetServerOperations
  {
    void init(string assemblyPath, IPDMeta pdMeta);
    int callOperation1(string className, string operationName, IPDObject pdObject);
    int callOperation2(string className, string operationName, IPDObject pdObject, string[] inParams, out string[] outParams);
  }
}
