/*
 * Declares the dual COM interface for an operation outcome. It keeps separate error and warning
 * lists, read by position, with counts, summary flags and a primary return code. Methods add
 * entries or exceptions, merge a sub-result, clear, format as text, and look up entries by number.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("A2E93CE3-35C4-4374-8CDD-4394EDEB61EE"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanResult
	{
		int PrimaryReturnCode { get; }
		bool HasErrors { get; }
		bool HasWarnings { get; }
		bool HasWarningsErrors { get; }
		bool NoErrors { get; }
		bool NoWarnings { get; }
		bool NoWarningsErrors { get; }
		int ErrorCount { get; }
		int WarningCount { get; }
		INorvovanResultEntry GetError(int pos);
		INorvovanResultEntry GetWarning(int pos);
		void ClearAll();
		void ClearError();
		void ClearWarning();
		/// <summary>
		/// source and number default to null and 0, so COM callers may pass only a description. The
		/// same holds for AddWarning.
		/// </summary>
		void AddError(string description, string source = null, int number = 0);
		void AddWarning(string description, string source = null, int number = 0);
		void Append(INorvovanResult subResult);
		void AddReturnCode(EnumNorvovanReturnCode returnCode, string source, params object[] args);
		void AddException(Exception exception);
		string ToString(bool fullResult = true);
		bool HasWarning(int warningNumber);
		bool HasError(int errorNumber);
	}
}
