/*
 * Declares the dual COM interface for editing a multivalued recipient field by single values or
 * lists, with a clear flag and a reset of update information. It repeats the list members of
 * INorvovanBaseMultivalueEditor with concrete types, because generic interfaces cannot be exposed
 * to COM.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("9D3F24E0-AD7A-42A0-ACE0-6CE8FE2CA620"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanRecipientEditor
	{
		bool FlagClear { get; }
		void ResetUpdateInfo();
		void RemoveAllValues();
		void RemoveValue(INorvovanRecipient value);
		void AddValue(INorvovanRecipient value);
		void ReplaceValue(INorvovanRecipient valueToRemove, INorvovanRecipient valueToAdd);
		void ReplaceAllWithValue(INorvovanRecipient value);
		void RemoveValues(INorvovanRecipientList valueList);
		void AddValues(INorvovanRecipientList valueList);
		void ReplaceValues(INorvovanRecipientList valueListToRemove, INorvovanRecipientList valueListToAdd);
		void ReplaceAllWithValues(INorvovanRecipientList valueList);
	}
}
