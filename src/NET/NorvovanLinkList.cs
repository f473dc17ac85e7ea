/*
 * Holds NorvovanLink objects in a list and offers them to COM callers by position, by link id, or
 * as an in-memory ADO recordset. The constructor passes the context and client to the base class
 * and starts with an empty list. Because the list is internal, other code in the same assembly
 * fills it directly. GetAdoRecordset builds a fixed set of columns and copies each item into one
 * row. It reports failures through the returned result object rather than by throwing.
 */
using System;
using System.Runtime.InteropServices;
using BririTec.COM;
using BririTec.Core;

namespace BririTec.NET
{
    /// <summary>
    /// This is the COM-visible list of links, exposed only through INorvovanLinkList because no
    /// class interface is generated.
    /// </summary>
    [ComVisible(true)]
    [Guid("C78E29A6-E2FD-47C2-808E-7D08568EE2A1")]
    [ComDefaultInterface(typeof(BririTec.COM.INorvovanLinkList))]
    [ClassInterface(ClassInterfaceType.None)]
    public class NorvovanLinkList : BririTec.Core.NorvovanBase, BririTec.COM.INorvovanLinkList, BririTec.Core.INorvovanBaseList<BririTec.COM.INorvovanLink>
    {
        /// <summary>
        /// The order of this list fixes the positions used by GetItem and the row order of the
        /// recordset built in GetAdoRecordset.
        /// </summary>
        internal System.Collections.Generic.List<NorvovanLink> itemList;

        internal NorvovanLinkList(BririTec.NET.NorvovanContext norvovanContext, BririTec.NET.NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
            itemList = new System.Collections.Generic.List<NorvovanLink>();
        }

        /// <summary>
        /// Reads the list count on each call, so the loops below see items added to itemList at any
        /// time.
        /// </summary>
        public int ItemCount
        {
            get { return this.itemList.Count; }
        }

        /// <summary>
        /// Any position outside 0 to ItemCount minus 1 returns null, because the list indexer's
        /// out-of-range exception is caught here. For example, with three items, both -1 and 3 give
        /// null.
        /// </summary>
        public BririTec.COM.INorvovanLink GetItem(int pos)
        {
            try { return this.itemList[pos]; }
            catch { return null; }
        }

        /// <summary>
        /// Scans the list from the start and returns the first item whose IdLink matches. If
        /// several items share an id, the later ones are never returned. An empty list or no match
        /// gives null.
        /// </summary>
        public BririTec.COM.INorvovanLink GetItemByIdLink(int idLink)
        {
            for (int i = 0; i < this.ItemCount; i++)
            {
                var itm = this.itemList[i];
                if (itm.IdLink == idLink)
                    return itm;
            }
            return null;
        }

        public BririTec.COM.INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, BririTec.COM.INorvovanDataFormat dataFormat = null)
        {
            string objName = "BririTec.NorvovanLinkList.GetAdoRecordset()";
            BririTec.NET.NorvovanResult res = new NorvovanResult();
            // Assigned before the try block so the out value is defined on every path. If a step
            // after creation fails, the caller gets the partly built recordset together with an
            // error result.
            adoRecordset = null;
            try
            {
                adoRecordset = new ADODB.RecordsetClass();
                // Every column must be appended before Open, because the recordset's layout is
                // fixed once it is opened.
                adoRecordset.Fields.Append("IdLink", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("LinkType", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("IdObjectFrom", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("IdObjectTo", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("Url", ADODB.DataTypeEnum.adVarWChar, 1024);
                adoRecordset.Fields.Append("LinkDescr", ADODB.DataTypeEnum.adVarWChar, 256);
                adoRecordset.Fields.Append("Title", ADODB.DataTypeEnum.adLongVarWChar, -1);
                adoRecordset.Fields.Append("IdDoc", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("FileName", ADODB.DataTypeEnum.adVarWChar, 256);
                adoRecordset.Fields.Append("DataFileName", ADODB.DataTypeEnum.adVarWChar, 256);
                adoRecordset.Fields.Append("FileDescr", ADODB.DataTypeEnum.adVarWChar, 256);
                adoRecordset.Fields.Append("FileType", ADODB.DataTypeEnum.adVarWChar, 50);
                adoRecordset.Fields.Append("IdVersion", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("VersionCounter", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("Version", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("Release", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("CurrentVersion", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("MD5", ADODB.DataTypeEnum.adVarWChar, 256);
                adoRecordset.Fields.Append("DateVersion", ADODB.DataTypeEnum.adDBTimeStamp);
                adoRecordset.Fields.Append("FileSize", ADODB.DataTypeEnum.adInteger);
                // Opening with no source and no connection creates a recordset that lives only in
                // memory and uses the fields appended above.
                adoRecordset.Open(Type.Missing, Type.Missing, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);

                for (int i = 0; i < this.ItemCount; i++)
                {
                    // AddNew starts a new row, the assignments below fill it, and Update stores
                    // it. Each row has to be stored before the next AddNew.
                    adoRecordset.AddNew();
                    BririTec.COM.INorvovanLink itm = this.GetItem(i);
                    adoRecordset.Fields["IdLink"].Value = itm.IdLink;
                    adoRecordset.Fields["LinkType"].Value = (int)itm.LinkType;
                    adoRecordset.Fields["IdObjectFrom"].Value = itm.IdObjectFrom;
                    adoRecordset.Fields["IdObjectTo"].Value = itm.IdObjectTo;
                    adoRecordset.Fields["IdDoc"].Value = itm.IdDoc;
                    adoRecordset.Fields["Url"].Value = itm.Url;
                    adoRecordset.Fields["LinkDescr"].Value = itm.LinkDescr;
                    adoRecordset.Fields["Title"].Value = itm.Title;
                    adoRecordset.Fields["IdDoc"].Value = itm.IdDoc;
                    adoRecordset.Fields["FileName"].Value = itm.FileName;
                    adoRecordset.Fields["DataFileName"].Value = itm.DataFileName;
                    adoRecordset.Fields["FileDescr"].Value = itm.FileDescr;
                    adoRecordset.Fields["FileType"].Value = itm.FileType;
                    adoRecordset.Fields["IdVersion"].Value = itm.IdVersion;
                    adoRecordset.Fields["VersionCounter"].Value = itm.VersionCounter;
                    adoRecordset.Fields["Version"].Value = itm.Version;
                    adoRecordset.Fields["Release"].Value = itm.Release;
                    adoRecordset.Fields["CurrentVersion"].Value = itm.CurrentVersion;
                    adoRecordset.Fields["MD5"].Value = itm.MD5;
                    adoRecordset.Fields["DateVersion"].Value = itm.DateVersion;
                    adoRecordset.Fields["FileSize"].Value = itm.FileSize;
                    adoRecordset.Update();

                }
                // Moves to the first row so callers start reading from the top. It is skipped for
                // an empty list because there is no row to move to.
                if (this.ItemCount > 0)
                    adoRecordset.MoveFirst();
            }
            catch (Exception exc)
            {
                // Records the error code with this method's name, then attaches the exception
                // itself, so the caller can see both what failed and why.
                res.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, objName);
                res.AddException(exc);
            }

            return res;
        }
    }
}
