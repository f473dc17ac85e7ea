/*
 * Declares a COM-visible list type with no members of its own; its behaviour comes from
 * NorvovanBase, which receives the context and client given at construction.
 */
using BririTec.Core;
using System;
using System.Runtime.InteropServices;

namespace BririTec.NET
{
    /// <summary>
    /// COM clients see only INorvovanTreeNodeLinkList; changing the Guid breaks existing
    /// registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("BACF89CD-1348-49AF-97A1-A38B8ECAE47E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(BririTec.COM.INorvovanTreeNodeLinkList))]
    public class NorvovanTreeNodeList : NorvovanBase, BririTec.COM.INorvovanTreeNodeLinkList
    {
        #region Public Methods
        #region Constructors
        /// <summary>
        /// Internal, so code outside this assembly, COM clients included, cannot construct it
        /// directly; both arguments pass unchanged to the base constructor.
        /// </summary>
        internal NorvovanTreeNodeList(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient) { }
        #endregion
        #endregion

    }
}
