/*
 * Declares the dual COM interface for creating, updating, fetching and deleting subjects, managing
 * membership and changing or resetting passwords. Settable properties describe one subject, while
 * FlagSystem is read-only. Calls that name another subject take an id and a name, and the name
 * defaults to an empty string.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("9784E9DD-06BD-448F-ACDE-7FF91F24DAC1"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanSubjectMaker
	{
		int IdSubject { get; set; }
		EnumNorvovanFlagSubject FlagSubject { get; set; }
		EnumNorvovanFlagSystem FlagSystem { get; }
		string Subject { get; set; }
		string FullName { get; set; }
		string Description { get; set; }
		string Email { get; set; }
		string DomainUser { get; set; }
		void Reset();
		void LoadSubject(INorvovanSubject subject);
		/// <summary>
		/// Unlike the other subject-naming calls here, the subject name has no default, so COM
		/// callers must pass both arguments.
		/// </summary>
		INorvovanResult GetSubject(int idSubject, string subject);
		INorvovanResult DeleteSubject(int idSubject, string subject = "");
		INorvovanResult CreateSubject();
		INorvovanResult UpdateSubject();
		INorvovanResult AddMember(int idSubject, string subject = "");
		INorvovanResult RemoveMember(int idSubject, string subject = "");
		INorvovanResult InsertInto(int idSubject, string subject = "");
		INorvovanResult RemoveFrom(int idSubject, string subject = "");
		INorvovanResult ChangePassword(string oldPassword, string newPassword);
		/// <summary>
		/// ResetPassword takes an admin password and a target subject, while ChangePassword takes
		/// only the old and new passwords.
		/// </summary>
		INorvovanResult ResetPassword(string adminPassword, int idSubject, string subject, string newPassword);
	}
}
