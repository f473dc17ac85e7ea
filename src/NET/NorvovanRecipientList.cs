/*
 * Holds an in-memory list of recipients for COM callers and can copy it into an ADO recordset that
 * lives only in memory. Other code in the assembly fills the internal itemList. Callers read it
 * through ItemCount and GetItem, and GetAdoRecordset walks the same accessors to build one row per
 * recipient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BririTec.Core;
using ADODB;

#pragma warning disable 1591
namespace BririTec.NET
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("A738C981-A537-4BEA-9528-A969B0B4C027")]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanRecipientList))]
	public class NorvovanRecipientList : NorvovanBase, COM.INorvovanRecipientList, INorvovanBaseList<COM.INorvovanRecipient>
	{
		/// <summary>
		/// Created empty by the constructor; code elsewhere in the assembly adds recipients to it
		/// directly.
		/// </summary>
		internal List<COM.INorvovanRecipient> itemList;

		internal NorvovanRecipientList(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
			: base(norvovanContext, norvovanClient)
		{
			itemList = new List<COM.INorvovanRecipient>(); ;
		}

		public int ItemCount
		{
			get { return itemList.Count; }
		}

		/// <summary>
		/// A position outside 0..ItemCount-1 raises ArgumentOutOfRangeException, which is swallowed
		/// so that COM callers get null instead.
		/// </summary>
		public COM.INorvovanRecipient GetItem(int pos)
		{
			try
			{
				return itemList[pos];
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get an ADO recordset from the INorvovanRecipientList object
		/// </summary>       
		/// <returns>Result object with return code. You can check 'Succeeded' and 'HasErrors' properties of the return object</returns> 
		public COM.INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, COM.INorvovanDataFormat dataFormat = null)
		{
			string SOURCE = "BririTec.NorvovanRecipientList.GetAdoRecordset()";
			NorvovanResult norvovanResult = new NorvovanResult();
			// The recordset is assigned inside the try before any row is added, so if a later step
			// throws, the caller gets a partly filled recordset as well as an
			// Error_InternalException entry in the result.
			adoRecordset = null;
			
			try
			{
				adoRecordset = new ADODB.Recordset();
				// All five columns are nullable; the three text columns hold up to 256 characters
				// and the two numeric ones are 64-bit integers.
				adoRecordset.Fields.Append("IdSubject", ADODB.DataTypeEnum.adBigInt, 0, ADODB.FieldAttributeEnum.adFldIsNullable, System.Reflection.Missing.Value);
				adoRecordset.Fields.Append("Subject", ADODB.DataTypeEnum.adVarWChar, 256, ADODB.FieldAttributeEnum.adFldIsNullable, System.Reflection.Missing.Value);
				adoRecordset.Fields.Append("FullName", ADODB.DataTypeEnum.adVarWChar, 256, ADODB.FieldAttributeEnum.adFldIsNullable, System.Reflection.Missing.Value);
				adoRecordset.Fields.Append("Description", ADODB.DataTypeEnum.adVarWChar, 256, ADODB.FieldAttributeEnum.adFldIsNullable, System.Reflection.Missing.Value);
				adoRecordset.Fields.Append("FlagFeedback", ADODB.DataTypeEnum.adBigInt, 0, ADODB.FieldAttributeEnum.adFldIsNullable, System.Reflection.Missing.Value);
				// Opening with no source and no connection gives a recordset held only in memory,
				// and batch optimistic locking lets rows be added and updated locally.
				adoRecordset.Open(System.Reflection.Missing.Value, System.Reflection.Missing.Value, ADODB.CursorTypeEnum.adOpenDynamic, ADODB.LockTypeEnum.adLockBatchOptimistic, -1);

				for (int n = 0; n < this.ItemCount; n++)
				{
					adoRecordset.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
					COM.INorvovanRecipient cc = this.GetItem(n);
					adoRecordset.Fields["IdSubject"].Value = cc.IdSubject;
					adoRecordset.Fields["Subject"].Value = cc.Subject;
					adoRecordset.Fields["FullName"].Value = cc.FullName;
					adoRecordset.Fields["Description"].Value = cc.Description;
					adoRecordset.Fields["FlagFeedback"].Value = (int)cc.FlagFeedback;
					adoRecordset.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
				}
				// Moving to the first row lets the caller read from the start; this is skipped for
				// an empty list, which has no row to move to.
				if (this.ItemCount > 0) adoRecordset.MoveFirst();
			}
			catch(Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}
	}
}
