/*
 * Declares the dual read-only COM interface for a workflow: its id, name, description and starting
 * status id.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace BririTec.COM
{
    [ComVisible(true)]
	[Description("Workflow NorvoVan")]
	[Guid("DEA0C1D2-2EF8-48DE-9D94-F7E24B8FC85E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanWorkflow
	{
		int IdWorkflow { get; }
		string WorkflowName { get; }
		string WorkflowDescr { get; }
		int IdStatusStart { get; }
	}
}
