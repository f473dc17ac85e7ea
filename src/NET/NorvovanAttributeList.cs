/*
 * An attribute list exposed to COM that passes its context and client to NorvovanBase and adds no
 * members of its own.
 */
using System;
using BririTec.Core;
using System.Runtime.InteropServices;
using BririTec.COM;

namespace BririTec.NET
{
    [Guid("8A0AAFF0-3B0A-4324-B963-F254D04346E0")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(INorvovanAttributeList))]
    [ComVisible(true)]
    public class NorvovanAttributeList : NorvovanBase, INorvovanAttributeList
    {
        internal NorvovanAttributeList(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext,norvovanClient)
        {
        }
    }
}
