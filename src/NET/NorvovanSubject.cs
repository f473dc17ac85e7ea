/*
 * Holds one subject record, three integers and five strings, in internal fields that code in the
 * same assembly sets and that COM callers can only read through getters.
 */
using System;

using System.Xml.Serialization;


namespace BririTec.NET
{
	/// <summary>
	/// With ClassInterfaceType.None no class interface is generated, so COM callers reach these
	/// members through INorvovanSubject.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("824B0E40-810C-4E17-9883-4EFD387369B5")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanSubject))]
	public class NorvovanSubject : Core.NorvovanBase, COM.INorvovanSubject
	{
		// Data members

		internal Int32 idSubject;
		internal Int32 flagSubject;
		internal Int32 flagSystem;
		internal string subject;
		internal string fullName;
		internal string description;
		internal string domainUser;
		internal string email;

		/// <summary>
		/// Sets idSubject and flagSystem to 0, flagSubject to 1, and subject, fullName, description
		/// and email to empty strings, so those read as empty rather than null until they are
		/// filled; the context and client go straight to the base constructor.
		/// </summary>
		internal NorvovanSubject(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
		{
			// members initialization

			idSubject = 0;
			flagSubject = 1;
			flagSystem = 0;
			subject = "";
			fullName = "";
			description = "";
			email = "";
		}

		//------------------------------------------------------------------------------
		// Exported interface
		//------------------------------------------------------------------------------
		[System.Runtime.InteropServices.ComVisible(true)]
		public Int32 IdSubject
		{
			get
			{
				return idSubject;
			}
		}
		[System.Runtime.InteropServices.ComVisible(true)]
		public Int32 FlagSubject
		{
			get
			{
				return flagSubject;
			}
		}
		[System.Runtime.InteropServices.ComVisible(true)]
		public Int32 FlagSystem
		{
			get
			{
				return flagSystem;
			}
		}
		[System.Runtime.InteropServices.ComVisible(true)]
		public string Subject
		{
			get
			{
				return subject;
			}
		}
		[System.Runtime.InteropServices.ComVisible(true)]
		public string FullName
		{
			get
			{
				return fullName;
			}
		}
		[System.Runtime.InteropServices.ComVisible(true)]
		public string Description
		{
			get
			{
				return description;
			}
		}
		[System.Runtime.InteropServices.ComVisible(true)]
		public string DomainUser
		{
			get
			{
				return domainUser;
			}
		}
		[System.Runtime.InteropServices.ComVisible(true)]
		public string Email
		{
			get
			{
				return email;
			}
		}
}
}
