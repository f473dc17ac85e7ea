/*
 * Declares the dual read-only COM interface for a subject. Unlike the enum-typed flags in
 * INorvovanSubjectMaker, the subject and system flags here are plain integers.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("DD696906-1B38-4036-A57D-74F0ECBECBBF"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanSubject
	{
		int IdSubject { get; }
		int FlagSubject { get; }
		int FlagSystem { get; }
		string Subject { get; }
		string FullName { get; }
		string Description { get; }
		string Email { get; }
		string DomainUser { get; }
	}
}
