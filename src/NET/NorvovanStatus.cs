/*
 * Holds one status row as an id, a name, a description and a workflow id, kept in internal fields
 * and offered to callers only through getters.
 */
using System;



namespace BririTec.NET
{
	/// <summary>
	/// Read-only status row to COM callers; only NorvovanStatusSelector fills the internal fields,
	/// from server XML.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("E65BDF26-D158-4AF6-9DF8-C4C5B2F366B1")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanStatus))]
	public class NorvovanStatus : Core.NorvovanBase, COM.INorvovanStatus
	{
		// Data members

		internal Int32 idStatus;
		internal string statusName;
		internal string statusDescr;
		/// <summary>
		/// The selector replaces a value of 0 or below with its workflow filter.
		/// </summary>
		internal Int32 idWorkflow;

		/// <summary>
		/// Starts from 0 and empty strings, so a row whose XML lacks an attribute reads as 0 or ""
		/// rather than null; the context and client go straight to the base class.
		/// </summary>
		internal NorvovanStatus(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
		{
			// members initialization

			idStatus = 0;
			statusName = "";
			statusDescr = "";
			idWorkflow = 0;
		}

		//------------------------------------------------------------------------------
		// Exported interface
		//------------------------------------------------------------------------------

		public Int32 IdStatus
		{
			get
			{
				return idStatus;
			}
		}
		public string StatusName
		{
			get
			{
				return statusName;
			}
		}
		public string StatusDescr
		{
			get
			{
				return statusDescr;
			}
		}
		public Int32 IdWorkflow
		{
			get
			{
				return idWorkflow;
			}
		}
	}
}
