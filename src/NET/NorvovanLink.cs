/*
 * Describes one link from a source object to a target, which LinkType classifies as an external
 * URL, an internal object or a document on an object, along with the target file's version
 * metadata. The file fields are internal and read-only to callers. NorvovanUtility turns the
 * decorated file names into plain names, URLs and size text, and downloads go through the client
 * passed to the constructor. reset returns every field to its empty value.
 */
namespace BririTec.NET
{
    using BririTec.COM;
    using BririTec.Core;
    using System;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(INorvovanLink)), ComVisible(true), Guid("A1722A8B-4540-46DC-A62F-8414CD2EC976")]
    public class NorvovanLink : NorvovanBase, INorvovanLink
    {
        internal int idObjectFrom;
        /// <summary>
        /// Stored in decorated form; FileName and DataFileName strip it through NorvovanUtility,
        /// and the URLs and downloads use those plain names.
        /// </summary>
        internal string decoratedFileName;
        internal string decoratedDataFileName;
        internal string fileDescr;
        internal string fileType;
        internal int idVersion;
        internal int versionCounter;
        internal int version;
        internal int release;
        internal int currentVersion;
        internal string md5;
        internal DateTime dateVersion;
        internal int fileSize;
        internal string title;

        /// <summary>
        /// The string fields set here are set again by reset, which also clears every other field.
        /// </summary>
        internal NorvovanLink(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
        {
            this.decoratedFileName = "";
            this.decoratedDataFileName = "";
            this.fileDescr = "";
            this.fileType = "";
            this.md5 = "";
            this.reset();
        }

        /// <summary>
        /// Downloads the data file rather than the main file and saves it as DataFileName when no
        /// name is given; unlike DownloadFile it does not check the size it receives.
        /// </summary>
        public INorvovanResult DownloadDataFile(string dstFilePath, string dstFileName = null)
        {
            if (string.IsNullOrEmpty(dstFileName))
            {
                dstFileName = this.DataFileName;
            }
            int num = 0;
            return this.norvovanClient.Download(this.GetDataUrl(null), dstFilePath, dstFileName, out num);
        }

        public INorvovanResult DownloadFile(string dstFilePath, string dstFileName = null)
        {
            string functionFullName = "BririTec.NorvovanDocuments.DownloadFile()";
            if (string.IsNullOrEmpty(dstFileName))
            {
                dstFileName = this.FileName;
            }
            int num = 0;
            // num receives the size reported by the client's download, compared below against the
            // recorded size.
            INorvovanResult result = this.norvovanClient.Download(this.GetUrl(null), dstFilePath, dstFileName, out num);
            // A FileSize of 0 skips the check. Example: FileSize 2048 and num 2000 add
            // Warning_DownloadFileSizeMismatch with arguments 2000 and 2048 to the result, which
            // is still returned.
            if ((this.FileSize > 0) && (this.FileSize != num))
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Warning_DownloadFileSizeMismatch, functionFullName, new object[] { num, this.FileSize });
            }
            return result;
        }

        public string FormatFileSize(INorvovanDataFormat dataFormat = null)
        {
            return NorvovanUtility.FormatDocSize(this.FileSize, dataFormat);
        }

        public int IdLink { get; set; }

        public int IdObjectFrom
        {
            get { return this.idObjectFrom; }
            set { this.idObjectFrom = value; }
        }

        public int IdObjectTo { get; set; }

        public string Url { get; set; }

        public string LinkDescr { get; set; }

        public string Title
        {
            get { return this.title; }
        }

        public int IdDoc { get; set; }

        public string FileName
        {
            get { return NorvovanUtility.GetDocFileNameFromDecoratedName(this.decoratedFileName); }
        }

        /// <summary>
        /// Built from the client's base URL, the target object, the document id and the plain
        /// FileName.
        /// </summary>
        public string GetUrl(INorvovanDataFormat dataFormat = null)
        {
            return NorvovanUtility.FormatDocUrl(this.norvovanClient.NorvovanBaseUrl, this.IdObjectTo, this.IdDoc, this.FileName, dataFormat);
        }

        public string DataFileName
        {
            get { return NorvovanUtility.GetDocFileNameFromDecoratedName(this.decoratedDataFileName); }
        }

        public string GetDataUrl(INorvovanDataFormat dataFormat = null)
        {
            return NorvovanUtility.FormatDocUrl(this.norvovanClient.NorvovanBaseUrl, this.IdObjectTo, this.IdDoc, this.DataFileName, dataFormat);
        }

        public string FileDescr
        {
            get { return this.fileDescr; }
        }

        public string FileType
        {
            get { return this.fileType; }
        }

        public int IdVersion
        {
            get { return this.idVersion; }
        }

        public int VersionCounter
        {
            get { return this.versionCounter; }
        }

        public int Version
        {
            get { return this.version; }
        }

        public int Release
        {
            get { return this.release; }
        }

        public int CurrentVersion
        {
            get { return this.currentVersion; }
        }

        public string MD5
        {
            get { return this.md5; }
        }

        public DateTime DateVersion
        {
            get { return this.dateVersion; }
        }

        public int FileSize
        {
            get { return this.fileSize; }
        }

        internal void reset()
        {
            this.IdLink = 0;
            this.idObjectFrom = 0;
            this.IdObjectTo = 0;
            this.Url = "";
            this.LinkDescr = "";
            this.title = "";
            this.IdDoc = 0;
            this.decoratedFileName = "";
            this.decoratedDataFileName = "";
            this.fileDescr = "";
            this.fileType = "";
            this.idVersion = 0;
            this.versionCounter = 0;
            this.version = 0;
            this.release = 0;
            this.currentVersion = 0;
            this.md5 = "";
            // The empty date comes from the client rather than DateTime.MinValue.
            this.dateVersion = this.NorvovanClient.Empty_DateTime;
            this.fileSize = 0;
        }

        /// <summary>
        /// Only IdObjectTo and IdDoc decide the type. IdObjectTo 5 with IdDoc 7 is Document,
        /// IdObjectTo 5 with IdDoc 0 is Internal, and IdObjectTo of 0 or below is External whatever
        /// Url holds.
        /// </summary>
        public EnumNorvovanLinkType LinkType
        {
            get
            {
                if (this.IdObjectTo > 0)
                {
                    if (this.IdDoc > 0)
                    {
                        return EnumNorvovanLinkType.Document;
                    }
                    return EnumNorvovanLinkType.Internal;
                }
                return EnumNorvovanLinkType.External;
            }
        }
    }
}
