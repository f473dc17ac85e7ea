/*
 * Exposes one action to COM clients as read-only properties: its id, name and description, the ids
 * and names of its from and to statuses, and a workflow id. The fields are internal, so their
 * values are assigned from inside the assembly.
 */
using System.Runtime.InteropServices;
using BririTec.Core;
using BririTec.COM;

namespace BririTec.NET
{
	/// <summary>
	/// With ClassInterfaceType.None, COM clients see INorvovanAction as the default interface
	/// instead of a generated class interface.
	/// </summary>
	[ComVisible(true),
	Guid("69DD6FDB-5CE2-41FC-8F69-91D56D7CD305"),
	ComDefaultInterface(typeof(INorvovanAction)),
	ClassInterface(ClassInterfaceType.None)]
	public class NorvovanAction : NorvovanBase, INorvovanAction
	{
		internal int idAction;
		internal string actionName;
		internal string actionDescr;
		internal int idStatusFrom;
		internal string statusNameFrom;
		internal int idStatusTo;
		internal string statusNameTo;
		internal int idWorkflow;

		/// <summary>
		/// Every field starts blank, and idWorkflow is not assigned here, so it keeps 0.
		/// </summary>
		internal NorvovanAction(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
		{
			this.idAction = 0;
			this.actionName = "";
			this.actionDescr = "";
			this.idStatusFrom = 0;
			this.statusNameFrom = "";
			this.idStatusTo = 0;
			this.statusNameTo = "";
		}

		public int IdAction
		{
			get
			{
				return this.idAction;
			}
		}

		public string ActionName
		{
			get
			{
				return this.actionName;
			}
		}
		public string ActionDescr
		{
			get
			{
				return this.actionDescr;
			}
		}

		public int IdStatusFrom
		{
			get
			{
				return this.idStatusFrom;
			}
		}
		public string StatusNameFrom
		{
			get
			{
				return this.statusNameFrom;
			}
		}

		public int IdStatusTo
		{
			get
			{
				return this.idStatusTo;
			}
		}
		public string StatusNameTo
		{
			get
			{
				return this.statusNameTo;
			}
		}

		public int IdWorkflow
		{
			get
			{
				return this.idWorkflow;
			}
		}

	}
}
