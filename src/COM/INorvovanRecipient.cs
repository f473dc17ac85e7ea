using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	/// <summary>
	/// Recipient of an object; a caller fills IdSubject and FlagFeedback and hands it to INorvovanRecipientEditor.
	/// </summary>
	[ComVisible(true), Guid("642B7549-131A-4F67-AF3C-E5F72F837F7B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanRecipient
	{
		int IdSubject { get; set; }
		string Subject { get; }
		string FullName { get; }
		string Description { get; }
		EnumNorvovanFlagFeedback FlagFeedback { get; set; }
	}
}
