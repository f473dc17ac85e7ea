/*
 * Read-only record for a single class, describing its id, flags, name, description and workflow.
 * The public properties only read the internal fields, so values can change only through those
 * fields.
 */
using System;
using System.Runtime.InteropServices;

using BririTec.Core;
using BririTec.COM;

using ADODB;

namespace BririTec.NET
{
    [Guid("ED9C16F4-2048-47CA-B603-8CA979CA8991")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
	[ComDefaultInterface(typeof(INorvovanClass))]
	public class NorvovanClass : NorvovanBase, INorvovanClass
    {
		internal int idClass;
		internal int flagEnable;
		internal int flagSystem;
		internal string className;
		internal string classDescr;
		internal int idWorkflow;
		internal string workflowName;


		/// <summary>
		/// Zero and empty-string defaults mean an unfilled object reports id 0 and empty names,
		/// never null strings.
		/// </summary>
		internal NorvovanClass(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : 
			base(norvovanContext, norvovanClient)
        {
            idClass = 0;
            flagEnable = 0;
            flagSystem = 0;
            className = "";
            classDescr = "";
            idWorkflow = 0;
			workflowName = "";
        }

		public int IdClass
		{
			get { return idClass; }
		}

        public int FlagEnable
        {
            get { return flagEnable; }
        }

        public int FlagSystem
        {
            get { return flagSystem; }
        }

        public string ClassName
        {
            get { return className; }
        }


        public string ClassDescr
        {
			get { return classDescr; }
        }

        public int IdWorkflow
        {
            get { return idWorkflow; }
        }

        public string WorkflowName
        {
            get { return workflowName; }
        }
    }

}
