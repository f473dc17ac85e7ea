/*
 * Holds one page of object rows together with the view that describes their columns, and exports
 * them as an in-memory ADO recordset. The selector fills view and itemList directly after reset,
 * and callers read them back through ItemCount, GetItem and GetItemByIdObject. GetAdoRecordset
 * first declares every field, from view columns, fixed object columns and optional document
 * columns, then opens the recordset and writes one record per row, looking each field up by the
 * same name it was declared under.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

using ADODB;

using BririTec.COM;
using Helpers;
using BririTec.Core;

namespace BririTec.NET
{
	/// <summary>
	/// COM clients see only INorvovanObjectViewList; the internal fields are filled by code inside
	/// the assembly.
	/// </summary>
	[ComDefaultInterface(typeof(INorvovanObjectViewList))]
	[Guid("C3552299-993C-4D21-91C6-6FF580039B0D")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class NorvovanObjectViewList : NorvovanBase, INorvovanObjectViewList
	{
		/// <summary>
		/// Describes the columns of every row in itemList; rows are parsed against it and
		/// GetAdoRecordset walks it for field names and types.
		/// </summary>
		internal NorvovanView view;
		/// <summary>
		/// reset leaves this untouched, and Attribute returns whatever it holds.
		/// </summary>
		internal NorvovanAttribute attribute;
		internal List<NorvovanObjectView> itemList;

		internal NorvovanObjectViewList (NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base (norvovanContext, norvovanClient)
		{
			reset ();
		}

		public INorvovanView View {
			get { return view; }
		}

		public INorvovanAttribute Attribute {
			get { return attribute; }
		}

		public int ItemCount {
			get { return itemList.Count; }
		}

		/// <summary>
		/// An index out of range is caught and gives null instead of an exception.
		/// </summary>
		public INorvovanObjectView GetItem (int pos)
		{
			try {
				return itemList [pos];
			} catch {
				return null;	
			}
		}

		/// <summary>
		/// Linear scan that returns the first row with the given IdObject, or null when none
		/// matches.
		/// </summary>
		public INorvovanObjectView GetItemByIdObject (int idObject)
		{
			for (int index = 0; index < ItemCount; index++) {
				NorvovanObjectView norvovanObjectView = itemList [index];
				if (norvovanObjectView.IdObject == idObject) {
					return norvovanObjectView;
				}
			}
			return null;
		}
		/// <summary>
		/// Failures come back as an Error_InternalException result instead of an exception;
		/// adoRecordset stays null when the failure happens before it is created.
		/// </summary>
		public INorvovanResult GetAdoRecordset (out Recordset adoRecordset, INorvovanDataFormat dataFormat = null)
		{
			string where = "BririTec.NorvovanObjectSelector.GetAdoRecordset()";
			NorvovanResult result = new NorvovanResult ();
			adoRecordset = null;

			try {
				if (dataFormat == null) {
					dataFormat = norvovanClient.Default_NorvovanDataFormat;
				}

                // Fixed object columns start as true and are switched off below when the view
                // already has a column of the same name, so a view with a Title column keeps its
                // own Title field and no second Title field is declared.
                Dictionary<string, bool> dictViewCol = new Dictionary<string, bool>();

                dictViewCol.Add("IdObject", true);
                dictViewCol.Add("IdStatus", true);
                dictViewCol.Add("StatusName", true);
                dictViewCol.Add("IdClass", true);
                dictViewCol.Add("ClassName", true);
                dictViewCol.Add("IdLanguage", true);
                dictViewCol.Add("Title", true);
                dictViewCol.Add("EventText", true);
                dictViewCol.Add("DateCreation", true);
                dictViewCol.Add("DateModify", true);
                dictViewCol.Add("FlagPrivate", true);
                dictViewCol.Add("IdOwner", true);
                dictViewCol.Add("Lock", true);

				adoRecordset = new Recordset ();

				string fieldDescr;
				for (int i = 0; i < view.ItemCount; i++) {
                    NorvovanViewCol col = (NorvovanViewCol)view.GetItem(i);

                    if (dictViewCol.ContainsKey(col.ColumnName))
                    {
                        dictViewCol[col.ColumnName] = false;
                    }

					// Field names go by the format: AttrName first, then ColumnName, else the
					// translated label; the fill loop below uses the same order so the names
					// match.
					if (dataFormat.Recordset_Attribute_ColumnNameIs_AttrName) {
						fieldDescr = col.AttrName;
					} else if (dataFormat.Recordset_Attribute_ColumnNameIs_ColumnName) {
						fieldDescr = col.ColumnName;
					} else {
                        fieldDescr = col.LanguageLabel;
					}
					// A hidden view column gets a field only when the format shows hidden columns.
					if (col.Show || dataFormat.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn) {
						norvovanClient.appendAdodbRecordsetColumn (adoRecordset, fieldDescr, col.DataType);
					}
				}
				// Fixed object columns are declared only together with hidden columns.
				if (dataFormat.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn) {
					if (dictViewCol["IdObject"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "IdObject", EnumNorvovanDataType.IntegerType);
			        if (dictViewCol["IdStatus"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "IdStatus", EnumNorvovanDataType.IntegerType);
					if (dictViewCol["StatusName"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "StatusName", EnumNorvovanDataType.ShortTextType);
					if (dictViewCol["IdClass"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "IdClass", EnumNorvovanDataType.IntegerType);
					if (dictViewCol["ClassName"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "ClassName", EnumNorvovanDataType.ShortTextType);
					if (dictViewCol["IdLanguage"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "IdLanguage", EnumNorvovanDataType.ShortTextType);
					if (dictViewCol["Title"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "Title", EnumNorvovanDataType.LongTextType);
					if (dictViewCol["EventText"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "EventText", EnumNorvovanDataType.LongTextType);
					if (dictViewCol["DateCreation"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "DateCreation", EnumNorvovanDataType.DateTimeType);
					if (dictViewCol["DateModify"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "DateModify", EnumNorvovanDataType.DateTimeType);
					if (dictViewCol["FlagPrivate"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "FlagPrivate", EnumNorvovanDataType.BooleanType);
				    if (dictViewCol["IdOwner"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "IdOwner", EnumNorvovanDataType.IntegerType);
					if (dictViewCol["Lock"]) norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "Lock", EnumNorvovanDataType.IntegerType);
				}
				if (dataFormat.Recordset_Document_ColumnVisibility_ShowColumn) {
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "IdDoc", EnumNorvovanDataType.IntegerType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "FileName", EnumNorvovanDataType.LongTextType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "DataFileName", EnumNorvovanDataType.LongTextType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "FileDescr", EnumNorvovanDataType.LongTextType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "Version", EnumNorvovanDataType.IntegerType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "Release", EnumNorvovanDataType.IntegerType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "IdVersion", EnumNorvovanDataType.IntegerType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "CurrentVersion", EnumNorvovanDataType.IntegerType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "Url", EnumNorvovanDataType.LongTextType);
					norvovanClient.appendAdodbRecordsetColumn (adoRecordset, "DataUrl", EnumNorvovanDataType.LongTextType);
				}
				unchecked {
					// Opening with no source and -1 for cursor type, lock type and options builds
					// the recordset from the fields appended above, so every field must be
					// declared before this call.
					adoRecordset.Open (Missing.Value, Missing.Value, (CursorTypeEnum)(-1), (LockTypeEnum)(-1), -1);
				}

                for (int k = 0; k < ItemCount; k++)
                {
                    adoRecordset.AddNew(Missing.Value, Missing.Value);
                    INorvovanObjectView objectView = GetItem(k);
                    // A column that got no field, such as a hidden one, fails the Fields lookup,
                    // and the empty catch moves on to the next column.
                    for (int i = 0; i < view.ItemCount; i++)
                    {
                        NorvovanViewCol col = (NorvovanViewCol)view.GetItem(i);
                        if (dataFormat.Recordset_Attribute_ColumnNameIs_AttrName)
                        {
                            fieldDescr = col.AttrName;
                        }
                        else if (dataFormat.Recordset_Attribute_ColumnNameIs_ColumnName)
                        {
                            fieldDescr = col.ColumnName;
                        }
                        else
                        {
                            fieldDescr = col.LanguageLabel;
                        }
                        try
                        {
                            switch (col.DataType)
                            {
                                case EnumNorvovanDataType.EnumListType:
                                    // Enum lists are written as their ToString(null) text and
                                    // object lists as their child count, so a column with three
                                    // linked objects shows "3".
                                    INorvovanEnumList enumList = ((NorvovanAttrValueList)objectView.AttrValueList).itemDictionary[col.ColumnName].ToNorvovanEnumList();
                                    adoRecordset.Fields[fieldDescr].Value = enumList.ToString(null);
                                    break;
                                case EnumNorvovanDataType.ObjectListType:
                                    INorvovanObjectViewList objectViewList = ((NorvovanAttrValueList)objectView.AttrValueList).itemDictionary[col.ColumnName].ToNorvovanObjectViewList();
                                    adoRecordset.Fields[fieldDescr].Value = objectViewList.ItemCount.ToString();
                                    break;
                                default:
                                    Object v = objectView.GetAttrValue(col);
                                    adoRecordset.Fields[fieldDescr].Value = ((INorvovanAttrValue)v).ToVariant();
                                    break;
                            }
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        // Each fixed value is written only when its field came from the fixed set
                        // rather than from the view.
                        if (dictViewCol["IdObject"]) adoRecordset.Fields["IdObject"].Value = objectView.IdObject;
                        if (dictViewCol["IdStatus"]) adoRecordset.Fields["IdStatus"].Value = objectView.IdStatus;
                        if (dictViewCol["StatusName"]) adoRecordset.Fields["StatusName"].Value = objectView.StatusName;
                        if (dictViewCol["IdClass"]) adoRecordset.Fields["IdClass"].Value = objectView.IdClass;
                        if (dictViewCol["ClassName"]) adoRecordset.Fields["ClassName"].Value = objectView.ClassName;
                        if (dictViewCol["IdLanguage"]) adoRecordset.Fields["IdLanguage"].Value = objectView.IdLanguage;
                        if (dictViewCol["Title"]) adoRecordset.Fields["Title"].Value = objectView.Title;
                        if (dictViewCol["EventText"]) adoRecordset.Fields["EventText"].Value = objectView.EventText;
                        if (dictViewCol["DateCreation"]) adoRecordset.Fields["DateCreation"].Value = objectView.DateCreation;
                        if (dictViewCol["DateModify"]) adoRecordset.Fields["DateModify"].Value = objectView.DateModify;
                        if (dictViewCol["FlagPrivate"]) adoRecordset.Fields["FlagPrivate"].Value = objectView.FlagPrivate;
                        if (dictViewCol["IdOwner"]) adoRecordset.Fields["IdOwner"].Value = objectView.IdOwner;
                        if (dictViewCol["Lock"]) adoRecordset.Fields["Lock"].Value = objectView.Lock;
                    }
                    catch
                    {
                    }
                    // Document fields come from the document the selector read for rows carrying
                    // an IdDoc.
                    if (dataFormat.Recordset_Document_ColumnVisibility_ShowColumn)
					{
						adoRecordset.Fields ["IdDoc"].Value = objectView.DocumentFound.IdDoc;
						adoRecordset.Fields ["FileName"].Value = objectView.DocumentFound.FileName;
						adoRecordset.Fields ["DataFileName"].Value = objectView.DocumentFound.DataFileName;
						adoRecordset.Fields ["FileDescr"].Value = objectView.DocumentFound.FileDescr;
						adoRecordset.Fields ["Version"].Value = objectView.DocumentFound.Version;
						adoRecordset.Fields ["Release"].Value = objectView.DocumentFound.Release;
						adoRecordset.Fields ["IdVersion"].Value = objectView.DocumentFound.IdVersion;
						adoRecordset.Fields ["CurrentVersion"].Value = objectView.DocumentFound.CurrentVersion;
						adoRecordset.Fields ["Url"].Value = objectView.DocumentFound.GetUrl ();
						adoRecordset.Fields ["DataUrl"].Value = objectView.DocumentFound.GetDataUrl ();
					}
					// Update saves the new record before the next AddNew.
					adoRecordset.Update (Missing.Value, Missing.Value);
				}
                // Moves to the first record only when there is one, since an empty recordset has
                // no record to move to.
                if (this.ItemCount > 0) adoRecordset.MoveFirst();
			} catch (Exception ex) {
				result.AddReturnCode (EnumNorvovanReturnCode.Error_InternalException, where);
				result.AddException (ex);
			}
			return result;
		}

		/// <summary>
		/// Replaces the view and item list with new empty objects rather than clearing them;
		/// attribute is left as it is.
		/// </summary>
		internal void reset ()
		{
			view = new NorvovanView (norvovanContext, norvovanClient);	
			itemList = new List<NorvovanObjectView> ();
		}
	}
}
