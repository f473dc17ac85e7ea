/*
 * Holds one workflow's id, name, description and starting status id and exposes them to COM
 * callers as read-only properties through INorvovanWorkflow. Its fields are internal, so code in
 * this assembly fills them after construction. Until then they hold the defaults the constructor
 * sets.
 */
using System;



namespace BririTec.NET
{
	/// <summary>
	/// Read-only workflow row to COM callers; only NorvovanWorkflowSelector fills the internal
	/// fields, from server XML.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("B1DEEFD0-2BF9-4C54-914A-8D4E0296C01C")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanWorkflow))]
	public class NorvovanWorkflow : Core.NorvovanBase, COM.INorvovanWorkflow
	{
		// Data members

		internal Int32 idWorkflow;
		internal string workflowName;
		internal string workflowDescr;
		internal Int32 idStatusStart;

		/// <summary>
		/// The context and client go to NorvovanBase. The fields start at 0 and empty strings, so a
		/// workflow that has not been filled yet returns "" rather than null from its string
		/// properties.
		/// </summary>
		internal NorvovanWorkflow(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
		{
			// members initialization

			idWorkflow = 0;
			workflowName = "";
			workflowDescr = "";
			idStatusStart = 0;
		}

		//------------------------------------------------------------------------------
		// Exported interface
		//------------------------------------------------------------------------------

		public Int32 IdWorkflow
		{
			get
			{
				return idWorkflow;
			}
		}
		public string WorkflowName
		{
			get
			{
				return workflowName;
			}
		}
		public string WorkflowDescr
		{
			get
			{
				return workflowDescr;
			}
		}
		public Int32 IdStatusStart
		{
			get
			{
				return idStatusStart;
			}
		}
	}
}
