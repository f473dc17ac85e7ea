/*
 * Reads and writes key data records through the client's Key_Data.asp web service. Get and
 * GetRecord send RecordKey and RecordType, plus RecordNumber for a single record, through
 * ParseResponse, then copy each returned "row" element's attributes into NorvovanKeyDataItem
 * objects. GetUrl pulls those same parameters from a URL's query string, checks them, and hands
 * off to GetRecord or Get. Set posts every field of an item with Action=SET. Each method catches
 * exceptions from its request and parsing steps and records them on the INorvovanResult it
 * returns.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;
using BririTec.COM;
using BririTec.Core;
using Helpers;

namespace BririTec.NET
{
    /// <summary>
    /// The Guid must stay fixed for registered COM clients. With ClassInterfaceType.None, COM sees
    /// only the members of INorvovanKeyData.
    /// </summary>
    [Guid("F1FC8180-EC05-4C02-A245-101D177406D1")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(INorvovanKeyData))]
    [ClassInterface(ClassInterfaceType.None)]
    public class NorvovanKeyData : NorvovanBase, INorvovanKeyData
    {
        #region Construction
        /// <summary>
        /// Hands the context and client to the base class; every method here uses them both to
        /// build requests and to construct the returned items and lists.
        /// </summary>
        internal NorvovanKeyData(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
        }
        #endregion Construction

        #region Interface Methods
        public INorvovanResult Get(string key, EnumNorvovanKeyDataRecordType recordType, out INorvovanKeyDataItemList recordList)
        {
            string METHOD = "BririTec.NorvovanKeyData.Get()";

            // The list is created before the try block, so the out parameter is always assigned.
            // Callers get an empty list when the call fails or the service returns no rows.
            recordList = new NorvovanKeyDataItemList(norvovanContext, norvovanClient);
            INorvovanResult result = new NorvovanResult();
            try
            {
                INorvovanRequest request = norvovanClient.CreateNorvovanRequest();
                request.SetParameter("RecordKey", key);
                // The record type is sent as its integer value, not as the enum name.
                request.SetParameter("RecordType", ((int)recordType).ToString());

                INorvovanResponse response;
                // The request is passed by ref, so ParseResponse can replace the local variable.
                // Its result replaces the fresh one; on errors that result is returned as is, with
                // the list still empty.
                result = norvovanClient.ParseResponse("/norvovan/system/webservices/Key_Data.asp", ref request, out response);
                if (result.HasErrors) { return result; }

                // The cast expects the concrete NorvovanResponse. Any other implementation throws
                // here, and the exception is reported as Error_InvalidData.
                XmlNode xmlData = ((NorvovanResponse)response).GetResponseDataNode();
                // Only direct child "row" elements are read. Zero matches leaves the list empty
                // without an error.
                XmlNodeList recordNodeList = xmlData.SelectNodes("row");

                for (int i = 0; i < recordNodeList.Count; i++)
                {
                    NorvovanKeyDataItem keyDataItem = new NorvovanKeyDataItem(norvovanContext, norvovanClient);
                    // Missing or unreadable attributes fall back to defaults: "" for key and data,
                    // Unknown for type, 0 for number, "text" for data type, DateTime.MinValue for
                    // expiration.
                    keyDataItem.RecordKey = XmlHelper.TryGetAttributeValue(recordNodeList[i], "RecordKey", "");
                    keyDataItem.RecordType = XmlHelper.TryGetAttributeEnumValue<EnumNorvovanKeyDataRecordType>(recordNodeList[i], "RecordType", EnumNorvovanKeyDataRecordType.Unknown);
                    keyDataItem.RecordNumber = XmlHelper.TryGetAttributeValue(recordNodeList[i], "RecordNumber", 0);
                    keyDataItem.RecordData = XmlHelper.TryGetAttributeValue(recordNodeList[i], "RecordData", "");
                    keyDataItem.DataType = XmlHelper.TryGetAttributeValue(recordNodeList[i], "DataType", "text");
                    keyDataItem.ExpirationDate = XmlHelper.TryGetAttributeValue(recordNodeList[i], "ExpirationDate", DateTime.MinValue);

                    ((NorvovanKeyDataItemList)recordList).ItemList.Add(keyDataItem);
                }
            }
            catch (Exception ex)
            {
                // Items added before the failure stay in recordList, so a partial list can come
                // back alongside the error.
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidData, METHOD);
                result.AddException(ex);
            }
            return result;
        }

        public INorvovanResult GetRecord(string key, EnumNorvovanKeyDataRecordType recordType, int recordNumber, out INorvovanKeyDataItem record)
        {
            string METHOD = "BririTec.NorvovanKeyData.GetRecord()";

            INorvovanResult result = new NorvovanResult();
            // A null record with no errors in the result means the service returned no matching
            // row.
            record = null;

            try
            {
                INorvovanRequest request = norvovanClient.CreateNorvovanRequest();
                request.SetParameter("RecordKey", key);
                request.SetParameter("RecordType", ((int)recordType).ToString());
                request.SetParameter("RecordNumber", recordNumber.ToString());

                INorvovanResponse response;
                result = norvovanClient.ParseResponse("/norvovan/system/webservices/Key_Data.asp", ref request, out response);
                if (result.HasErrors) { return result; }

                XmlNode xmlData = ((NorvovanResponse)response).GetResponseDataNode();
                // Only the first row is used, even if the response holds several.
                XmlNode recordNode = xmlData.SelectSingleNode("row");

                /* If the data exists */
                if (recordNode != null)
                {
                    record = new NorvovanKeyDataItem(norvovanContext, norvovanClient);
                    record.RecordKey = XmlHelper.TryGetAttributeValue(recordNode, "RecordKey", "");
                    record.RecordType = XmlHelper.TryGetAttributeEnumValue<EnumNorvovanKeyDataRecordType>(recordNode, "RecordType", EnumNorvovanKeyDataRecordType.Unknown);
                    record.RecordNumber = XmlHelper.TryGetAttributeValue(recordNode, "RecordNumber", 0);
                    record.RecordData = XmlHelper.TryGetAttributeValue(recordNode, "RecordData", "");
                    record.DataType = XmlHelper.TryGetAttributeValue(recordNode, "DataType", "text");
                    record.ExpirationDate = XmlHelper.TryGetAttributeValue(recordNode, "ExpirationDate", DateTime.MinValue);
                }
            }
            catch (Exception ex)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidData, METHOD);
                result.AddException(ex);
            }
            return result;
        }

        /// <summary>
        /// Parses a URL to determine the query parameters to use, using the results to search for and return one or more key data records.
        /// </summary>
        /// <remarks>parameter "url" replaces the following paramete: "key", "recordType", "recordNumber"</remarks>
        /// <param name="url"></param>
        /// <param name="recordList"></param>
        /// <returns></returns>
        public INorvovanResult GetUrl(string url, out INorvovanKeyDataItemList recordList)
        {
            string METHOD = "BririTec.NorvovanKeyData.GetUrl()";

            INorvovanResult result = new NorvovanResult();

            /* URL parameter variables */
            string key = "";
            // Unknown works as a "not supplied" marker that the check after parsing rejects.
            EnumNorvovanKeyDataRecordType recordType = EnumNorvovanKeyDataRecordType.Unknown;
            int recordNumber = 0;

            recordList = new NorvovanKeyDataItemList(norvovanContext, norvovanClient);

            try
            {
                // A relative or malformed URL makes the Uri constructor throw. The catch then
                // reports Error_InvalidUrl and returns with an empty list.
                Uri uri = new Uri(url);
                System.Collections.Specialized.NameValueCollection parameters = HttpUtility.ParseQueryString(uri.Query);
                // Contains on AllKeys compares names exactly, so a parameter spelled "recordkey"
                // is ignored and the key stays empty.
                if (parameters.AllKeys.Contains("RecordKey")) { key = parameters.Get("RecordKey"); }
                if (parameters.AllKeys.Contains("RecordType")) { recordType = EnumHelper.TryParse<EnumNorvovanKeyDataRecordType>(parameters.Get("RecordType"), EnumNorvovanKeyDataRecordType.Unknown); }
                // A missing or non-numeric RecordNumber becomes 0, which selects the list lookup
                // below. For example, RecordNumber=3 fetches one record, while RecordNumber=abc
                // fetches all records for the key and type.
                if (parameters.AllKeys.Contains("RecordNumber")) { recordNumber = ParseHelper.TryParseInt(parameters.Get("RecordNumber"), 0); }
            }
            catch (Exception ex)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidUrl, METHOD);
                result.AddException(ex);
                return result;
            }

            // Both required values are checked before any request is sent. The failing parameter's
            // name is attached to the return code.
            if (String.IsNullOrWhiteSpace(key)) { result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, METHOD, "RecordKey"); return result; }
            if (recordType == EnumNorvovanKeyDataRecordType.Unknown) { result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, METHOD, "RecordType"); return result; }

            INorvovanKeyDataItem record;
            // Only a positive record number asks for a single record; zero or negative numbers
            // fall through to the full list.
            if (recordNumber > 0)
            {
                result = GetRecord(key, recordType, recordNumber, out record);
                // The single record is wrapped in the list so that both branches give callers the
                // same output shape.
                if (record != null) { ((NorvovanKeyDataItemList)recordList).ItemList.Add(record); }
                return result;
            }
            else
            {
                // Get assigns a new list to recordList, replacing the one created at the start of
                // this method.
                return Get(key, recordType, out recordList);
            }
        }

        /// <summary>
        /// Sends every field of the given item with Action=SET. The response body is not read; only
        /// the result from ParseResponse is returned.
        /// </summary>
        public INorvovanResult Set(INorvovanKeyDataItem record)
        {
            string METHOD = "BririTec.NorvovanKeyData.Set()";

            INorvovanResult result = new NorvovanResult();
            try
            {
                INorvovanRequest request = norvovanClient.CreateNorvovanRequest();
                request.SetParameter("Action", "SET");
                request.SetParameter("RecordKey", record.RecordKey);
                request.SetParameter("RecordType", ((int)record.RecordType).ToString());
                request.SetParameter("RecordNumber", record.RecordNumber.ToString());
                request.SetParameter("RecordData", record.RecordData);
                request.SetParameter("DataType", record.DataType);
                // DateTime.MinValue is the same default Get uses for a missing expiration. When it
                // is set, the parameter is omitted instead of sending that value.
                if (record.ExpirationDate > DateTime.MinValue)
                {
                    // The date is formatted by the client's DateTimeToString rather than by
                    // ToString, so the service receives the client's format.
                    request.SetParameter("ExpirationDate", norvovanClient.DateTimeToString(record.ExpirationDate));
                }

                INorvovanResponse response;
                result = norvovanClient.ParseResponse("/norvovan/system/webservices/Key_Data.asp", ref request, out response);

            }
            catch (Exception ex)
            {
                // Unlike the read methods, failures here carry the general Exception code. A null
                // record also ends up here, because reading its RecordKey throws inside the try
                // block.
                result.AddReturnCode(EnumNorvovanReturnCode.Exception, METHOD);
                result.AddException(ex);
            }
            return result;
        }
        #endregion Interface Methods
    }
}
