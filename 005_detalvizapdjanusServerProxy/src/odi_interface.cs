using System;

namespace de.talviza.pd.janusServerProxy
{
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
  /// Mandatory is bit 14 (16384), CStrValVariable bit 15. Each is a single bit, so they can be OR'd
  /// with other flags and tested with &amp;.
  /// </summary>
  [Flags]
  public enum TypeFlag
  {
    Mandatory = 1 << 14,
    CStrValVariable = 1 << 15,
  }
}
