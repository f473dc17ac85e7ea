using System;

namespace BririTec.NET
{
    /// <summary>
    /// A single error or warning record. Number uses the NorvovanResult ranges: below 20000 for a
    /// warning, 20000 and up for an error.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("8340AD5E-2B3D-42BF-9683-00AC61A5C70B")]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanResultEntry))]
    public class NorvovanResultEntry: COM.INorvovanResultEntry
    {
        /// <summary>
        /// The placeholders are meant to be overwritten; AddEntry always overwrites Number, Source
        /// and Description but never sets Position.
        /// </summary>
        public NorvovanResultEntry()
        {
            this.Number = 0;
            this.Source = "a";
            this.Description = "b";
            this.Position = "c";
        }

        //------------------------------------------------------------------------------
        // Exported interface
        //------------------------------------------------------------------------------
        public int Number { get; set; }

        public string Source { get; set; }

        public string Position { get; set;  }

        public string Description { get; set;  }
    }
}
