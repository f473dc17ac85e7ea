/*
 * Holds the metadata of one stored document and builds URLs and downloads for its main file and
 * its data file through the owning client. GetXmlData fills every field from the attributes of one
 * XML node; after that, the public properties only read them. File names are stored in their
 * decorated form and are converted back by NorvovanUtility each time FileName or DataFileName is
 * read.
 */
using System;
using BririTec.Core;
using BririTec.COM;
using Helpers;
using System.Xml;
using System.Runtime.InteropServices;

namespace BririTec.NET
{
//================================
[Guid("FB77365F-4200-42FA-A865-FED0ECC3CE71")]
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[ComDefaultInterface(typeof(INorvovanDocument))]
public class NorvovanDocument : NorvovanBase, INorvovanDocument
{
    internal int idObject;
    internal int idDoc;
    internal int idVersion;
    internal int versionCounter;
    internal int version;
    internal int release;
    internal int currentVersion;
    internal DateTime dateVersion;
    internal int idUserLock;
    /// <summary>
    /// The decorated names start as empty strings, so FileName and DataFileName can be read before
    /// GetXmlData has run. localPath and the three file properties start as null.
    /// </summary>
    internal string decoratedFileName = "";
    internal string decoratedDataFileName = "";
    internal string localPath;
    internal string fileDescr = "";
    internal string fileType = "";
    internal string md5 = "";
    internal string userLock = "";
    internal string fileProp1;
    internal string fileProp2;
    internal string fileProp3;
    internal int fileSize;
    internal int tokenCS;

    internal NorvovanDocument(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
        : base(norvovanContext, norvovanClient)
    {
        // DateVersion starts at the client's Empty_DateTime, which is the same value GetXmlData
        // uses when the attribute is missing, so "no date" looks the same in both cases.
        this.dateVersion = norvovanClient.Empty_DateTime;
    }


    public int IdObject
    {
        get { return idObject; }
    }

    public int IdDoc
    {
        get { return idDoc; }
    }

    public string FileName
    {
        get { return NorvovanUtility.GetDocFileNameFromDecoratedName(decoratedFileName); }
    }

    public string GetUrl(INorvovanDataFormat dataFormat = null)
    {
        // The URL is built from the client's base URL, both ids and the plain file name.
        // dataFormat is passed through unchanged and is null by default.
        return NorvovanUtility.FormatDocUrl(this.norvovanClient.NorvovanBaseUrl, this.idObject, this.idDoc, this.FileName, dataFormat);
    }

    public string DataFileName
    {
        get { return NorvovanUtility.GetDocFileNameFromDecoratedName(decoratedDataFileName); }
    }

    public string GetDataUrl(INorvovanDataFormat dataFormat = null)
    {
        return NorvovanUtility.FormatDocUrl(this.norvovanClient.NorvovanBaseUrl, this.idObject, this.idDoc, this.DataFileName, dataFormat);
    }

    public string FileDescr
    {
        get { return fileDescr; }
    }

    public string FileType
    {
        get { return fileType; }
    }

    public int IdVersion
    {
        get { return idVersion; }
    }

    public int VersionCounter
    {
        get { return versionCounter; }
    }

    public int Version
    {
        get { return version; }
    }

    public int Release
    {
        get { return release; }
    }

    public int CurrentVersion
    {
        get { return currentVersion; }
    }

    public string MD5
    {
        get { return md5; }
    }

    public DateTime DateVersion
    {
        get { return dateVersion; }
    }

    public int IdUserLock
    {
        get { return idUserLock; }
    }
    public string UserLock
    {
        get { return userLock; }
    }

    public string LocalPath
    {
        get { return localPath; }
    }
    
    public string FileProp1
    {
        get { return fileProp1; }
    }

    public string FileProp2
    {
        get { return fileProp2; }
    }

    public string FileProp3
    {
        get { return fileProp3; }
    }

    public int FileSize
    {
        get { return fileSize; }
    }

    public int TokenCS
    {
        get { return tokenCS; }
    }

    public string FormatFileSize(INorvovanDataFormat dataFormat = null)
    {
        return NorvovanUtility.FormatDocSize(this.FileSize, dataFormat); 
    }

    public INorvovanResult DownloadFile(string dstFilePath, string dstFileName = null)
    {
        string sourceCookieLocation = "BririTec.NorvovanDocuments.DownloadFile()";
        // A null or empty target name falls back to the document's own plain file name.
        if (string.IsNullOrEmpty(dstFileName)) { dstFileName = this.FileName; }
        int iReceivedDataLength; INorvovanResult result = this.norvovanClient.Download(this.GetUrl(), dstFilePath, dstFileName, out iReceivedDataLength);
        // The size check runs only when a size is known: FileSize defaults to 0 when the attribute
        // is missing, and then no warning is added. For example, with FileSize 1024 and 1000 bytes
        // received, a warning carrying 1000 and 1024 is added to the download's result. The
        // download itself is not treated as failed.
        if (this.FileSize > 0 && this.FileSize != iReceivedDataLength)
        {
            result.AddReturnCode(EnumNorvovanReturnCode.Warning_DownloadFileSizeMismatch, sourceCookieLocation, iReceivedDataLength, this.FileSize);
        }
        return result;
    }

    public INorvovanResult DownloadDataFile(string dstFilePath, string dstFileName = null)
    {
        if (string.IsNullOrEmpty(dstFileName)) { dstFileName = this.DataFileName; }
        int iReceivedDataLength;
        // Unlike DownloadFile, this compares no sizes, and the received length is discarded.
        return this.norvovanClient.Download((this.GetDataUrl(null)), dstFilePath, dstFileName, out iReceivedDataLength);
    }

    internal void GetXmlData(XmlNode node)
    {
        // Each attribute falls back to a default when it is absent.
        this.idObject = node.TryGetAttributeValue<Int32>("IdObject", 0);
        this.idDoc = node.TryGetAttributeValue<Int32>("IdDoc", 0);
        // CurrentVersion falls back to idDoc, so idDoc must be read first. For example, a node
        // with IdDoc="7" and no CurrentVersion gives currentVersion 7.
        this.currentVersion = node.TryGetAttributeValue<Int32>("CurrentVersion", this.idDoc);
        this.decoratedDataFileName = node.TryGetAttributeValue<String>("DataFileName", "");
        this.dateVersion = node.TryGetAttributeValue<DateTime>("DateVersion", this.NorvovanClient.Empty_DateTime);
        this.fileDescr = node.TryGetAttributeValue<String>("FileDescr", "");
        this.decoratedFileName = node.TryGetAttributeValue<String>("FileName", "");
        this.fileSize = node.TryGetAttributeValue<Int32>("FileSize", 0);
        this.fileType = node.TryGetAttributeValue<String>("FileType", "");
        this.idUserLock = node.TryGetAttributeValue<Int32>("IdUserLock", 0);
        this.idVersion = node.TryGetAttributeValue<Int32>("IdVersion", 0);
        this.localPath = node.TryGetAttributeValue<String>("LocalPath", "");
        this.md5 = node.TryGetAttributeValue<String>("MD5", "");
        this.release = node.TryGetAttributeValue<Int32>("Release", 0);
        this.userLock = node.TryGetAttributeValue<String>("UserLock", "");
        this.version = node.TryGetAttributeValue<Int32>("Version", 0);
        this.versionCounter = node.TryGetAttributeValue<Int32>("VersionCounter", 0);
        // The three file properties fall back to null rather than "", so callers can tell a
        // missing attribute from an empty one.
        this.fileProp1 = node.TryGetAttributeValue<String>("FileProp1", null);
        this.fileProp2 = node.TryGetAttributeValue<String>("FileProp2", null);
        this.fileProp3 = node.TryGetAttributeValue<String>("FileProp3", null);
        this.tokenCS = node.TryGetAttributeValue<Int32>("TokenCS", 0);
    }
}//class

}//namespace
