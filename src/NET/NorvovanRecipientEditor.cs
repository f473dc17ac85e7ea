/*
 * Edits a set of recipients keyed by subject id and turns the pending changes into XML-like lists
 * of ids. The public COM methods cast their list argument to the generic list interface and hand
 * it to the base editor, which keeps addDictionary, removeDictionary and flagClear.
 * GetUpdateInfoStrings reads that state and reports one full replacement list when flagClear is
 * set, or else separate add and remove lists.
 */
using System;
using System.Linq;
using System.Text;
using BririTec.Core;
using ADODB;

#pragma warning disable 1591
namespace BririTec.NET
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("4C22A6FA-502B-48B3-8409-3C5FF31FBBFD")]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanRecipientEditor))]
	public class NorvovanRecipientEditor : NorvovanBaseMultivalueEditor<int,COM.INorvovanRecipient>, COM.INorvovanRecipientEditor
	{
		/// <summary>
		/// The cast throws InvalidCastException for a list object that does not implement the
		/// generic base list interface; the other three wrappers cast the same way.
		/// </summary>
		public void RemoveValues(COM.INorvovanRecipientList valueList)
		{
			base.RemoveValues((INorvovanBaseList<COM.INorvovanRecipient>)valueList);
		}

		public void AddValues(COM.INorvovanRecipientList valueList)
		{
			base.AddValues((INorvovanBaseList<COM.INorvovanRecipient>)valueList);
		}

		public void ReplaceValues(COM.INorvovanRecipientList valueListToRemove,COM.INorvovanRecipientList valueListToAdd)
		{
			base.ReplaceValues((INorvovanBaseList<COM.INorvovanRecipient>)valueListToRemove,(INorvovanBaseList<COM.INorvovanRecipient>)valueListToAdd);
		}

		public void ReplaceAllWithValues(COM.INorvovanRecipientList valueList)
		{
			base.ReplaceAllWithValues((INorvovanBaseList<COM.INorvovanRecipient>)valueList);
		}

		/// <summary>
		/// Recipients are keyed by IdSubject, and a null recipient maps to key 0.
		/// </summary>
		internal override int GetValueKey(COM.INorvovanRecipient recipient)
		{
			return (recipient == null?0:recipient.IdSubject);
		}

		/// <summary>
		/// With adds for subjects 12 and 7 this gives
		/// "&lt;Vs&gt;&lt;V&gt;12&lt;/V&gt;&lt;V&gt;7&lt;/V&gt;&lt;/Vs&gt;" in dictionary
		/// enumeration order. After a clear with no adds, subjectList is "&lt;Vs&gt;&lt;/Vs&gt;"
		/// and both other outputs stay empty, while an empty remove set leaves subjectListToRemove
		/// as "".
		/// </summary>
		internal void GetUpdateInfoStrings(out string subjectList,out string subjectListToAdd, out string subjectListToRemove)
		{
			subjectList = "";
			subjectListToAdd = "";
			subjectListToRemove = "";

			int n;

			StringBuilder sb = new StringBuilder();

			if (addDictionary.Count > 0 || flagClear)
			{
				sb.Append("<Vs>");
				for (n = 0; n < addDictionary.Count; n++)
				{
					sb.Append("<V>");
					sb.Append(addDictionary[addDictionary.Keys.ElementAt(n)].IdSubject.ToString());
					sb.Append("</V>");
				}
				sb.Append("</Vs>");
			}

			if (flagClear)
			{
				subjectList = sb.ToString();
				return;
			}

			subjectListToAdd = sb.ToString();

			StringBuilder sb2 = new StringBuilder();
			if (removeDictionary.Count > 0)
			{
				sb2.Append("<Vs>");
				for (n = 0; n < removeDictionary.Count; n++)
				{
					sb2.Append("<V>");
					sb2.Append(removeDictionary[removeDictionary.Keys.ElementAt(n)].IdSubject.ToString());
					sb2.Append("</V>");
				}
				sb2.Append("</Vs>");
				subjectListToRemove = sb2.ToString();
			}
		}
	}
}
