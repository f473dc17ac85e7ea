/*
 * Holds a recipient's subject id and feedback flag, both settable by COM callers, while subject,
 * fullName and description are readable but writable only inside the assembly.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ADODB;

using BririTec.COM;
using Helpers;
using BririTec.Core;

namespace BririTec.NET
{
	[ComVisible(true)]
	[ComDefaultInterface(typeof(INorvovanRecipient))]
	[Guid("F4CEB813-242E-40BA-AF75-08C8B0223215")]
	[ClassInterface(ClassInterfaceType.None)]
	public class NorvovanRecipient : NorvovanBase, INorvovanRecipient
	{
		internal string subject;
		internal string fullName;
		internal string description;

		internal NorvovanRecipient (NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base (norvovanContext, norvovanClient)
		{
			reset ();
		}
		public int IdSubject { get; set; }
		public string Subject { get { return subject; } }
		public string FullName { get { return fullName; } }
		public string Description { get { return description; } }
		public EnumNorvovanFlagFeedback FlagFeedback { get; set; }

		/// <summary>
		/// Restores IdSubject to 0 and FlagFeedback to NotRequired; the three text fields are left
		/// unchanged.
		/// </summary>
		internal void reset ()
		{
			IdSubject = 0;
			FlagFeedback = EnumNorvovanFlagFeedback.NotRequired;
		}
	}
}
