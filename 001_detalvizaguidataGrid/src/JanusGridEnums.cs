/*
 * Enumerations shared by the grid and its host: row marks, edit actions and their menu texts,
 * column types, reference-column buttons, alignments and error kinds.
 */
using System;

namespace de.talviza.gui.dataGrid
{
	/// <summary>
	/// The example host marks pending edits as Changed and refused ones as InvalidValues.
	/// </summary>
	public enum DataRowStatus
	{
		Changed,
		Invalid,
		InvalidValues
	}

	public enum JanusGridActionId
	{
		IdActionAbort,
		IdActionApply,
		IdActionAbortObject,
		IdActionApplyObject
	}

	public enum JanusGridTextId
	{
		IdContextMenuAbort,
		IdContextMenuApply,
		IdContextMenuAbortObject,
		IdContextMenuApplyObject
	}

	public enum JanusGridColumnType
	{
		Boolean,
		Integer,
		String,
		Double,
		Date,
		Time,
		Timestamp,
		Currency,
		Enumeration_Fixed,
		Enumeration_Extensible,
		ObjectReference,
		DropDownListReference,
		KeyedObjectReference
	}

	/// <summary>
	/// The buttons of a reference column; each is a single bit.
	/// </summary>
	[Flags]
	public enum JanusGridColumnButtons
	{
		NewEditButton = 1,
		SelectButton = 2,
		DisconnectButton = 4,
		DeleteButton = 8
	}

	public enum JanusGridColumnAlignment
	{
		Left,
		Center,
		Right
	}

	public enum JanusGridErrorInfoType
	{
		AttributeValueInvalid
	}
}
