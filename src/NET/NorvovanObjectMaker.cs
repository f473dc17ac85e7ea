/*
 * Builds and edits objects through web service calls: callers set the class, language, status,
 * privacy flag, attribute values, links and recipients on this instance, and CreateObject or
 * UpdateObject sends them through the client held by the base class, while other methods delete
 * objects or documents, run status actions and send notifications. Each method that returns a
 * result creates a fresh one, refuses with Error_InvalidOperationDuringFileUpload while this
 * instance's uploadPending flag is set, appends the result to GlobalResult and returns it. Files
 * queued in the upload list are sent either inline by UploadFiles or on a BackgroundWorker by
 * StartUpload; both paths run backgroundUploader_DoWork, which passes each item to
 * backgroundUploader_UploadFile. Progress and completion reach subscribers through
 * UploadProgressEvent and UploadCompletedEvent, and Reset restores the empty state between uses.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using BririTec.COM;

namespace BririTec.NET
{
    /// <summary>
    /// ClassInterfaceType.None exposes no generated class interface, so COM clients reach the
    /// object only through INorvovanObjectMaker, the default interface, and receive events through
    /// the INorvovanObjectMakerEvents source interface.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
    System.Runtime.InteropServices.ComSourceInterfaces(typeof(INorvovanObjectMakerEvents)),
    System.Runtime.InteropServices.Guid("0351B926-5285-4C82-B556-03C0C3D8FA33"),
    System.Runtime.InteropServices.ComDefaultInterface(typeof(INorvovanObjectMaker))]
    public class NorvovanObjectMaker : Core.NorvovanBase, INorvovanObjectMaker
    {
        /// <summary>
        /// Static, so one monitor is shared by every instance; it guards each instance's own
        /// uploadPending flag, so uploads on separate instances still contend briefly for the same
        /// lock during the check-and-set.
        /// </summary>
        private static object syncObject = new object();

        /// <summary>
        /// Running log: every method that returns a result, and each uploaded file, appends its
        /// result here; Reset replaces it with an empty one, dropping earlier entries.
        /// </summary>
        protected INorvovanResult globalResult;

        // Upload events management
        [System.Runtime.InteropServices.ComVisible(false)]
        public delegate void UploadProgressEventHandler(INorvovanUploadInfo uploadInfo, ref bool abortCurrentUpload, ref bool abortAll);
        /// <summary>
        /// Raised once per background upload from backgroundUploader_RunWorkerCompleted;
        /// UploadFiles never raises it.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public delegate void UploadCompletedEventHandler(INorvovanUploadInfo uploadInfo);

        /// <summary>
        /// Backing delegates for the two events, null while nobody is subscribed, which the
        /// progress callback and the completion handler test before invoking. The progress
        /// handler's ref flags let a subscriber stop the current file or ask to abort everything.
        /// </summary>
        private NorvovanObjectMaker.UploadProgressEventHandler uploadProgress;
        private NorvovanObjectMaker.UploadCompletedEventHandler uploadCompleted;

        /// <summary>
        /// Custom accessors update the backing field with a compare-and-swap loop instead of a
        /// lock, so a subscription made on one thread is not lost when another thread changes the
        /// list at the same moment.
        /// </summary>
        public event NorvovanObjectMaker.UploadProgressEventHandler UploadProgressEvent
        {
            add
            {
                // Snapshot of the current list; Delegate.Combine builds a new invocation list and
                // leaves this one unchanged.
                UploadProgressEventHandler uploadProgressEventHandler = this.uploadProgress;
                UploadProgressEventHandler uploadProgressEventHandler2;
                do
                {
                    uploadProgressEventHandler2 = uploadProgressEventHandler;
                    UploadProgressEventHandler value2 = (UploadProgressEventHandler)Delegate.Combine(uploadProgressEventHandler2, value);
                    // CompareExchange stores value2 only if the field still holds the snapshot and
                    // returns what it found; if another thread swapped in a different list, the
                    // returned value differs and the loop retries from it.
                    uploadProgressEventHandler = System.Threading.Interlocked.CompareExchange(ref this.uploadProgress, value2, uploadProgressEventHandler2);
                }
                while (uploadProgressEventHandler != uploadProgressEventHandler2);
            }
            remove
            {
                // Same loop with Delegate.Remove; removing a handler that is not in the list
                // leaves it as it was, and removing the last one leaves the field null.
                UploadProgressEventHandler uploadProgressEventHandler = this.uploadProgress;
                UploadProgressEventHandler uploadProgressEventHandler2;
                do
                {
                    uploadProgressEventHandler2 = uploadProgressEventHandler;
                    UploadProgressEventHandler value2 = (UploadProgressEventHandler)Delegate.Remove(uploadProgressEventHandler2, value);
                    uploadProgressEventHandler = System.Threading.Interlocked.CompareExchange(ref this.uploadProgress, value2, uploadProgressEventHandler2);
                }
                while (uploadProgressEventHandler != uploadProgressEventHandler2);
            }
        }
        public event NorvovanObjectMaker.UploadCompletedEventHandler UploadCompletedEvent
        {
            add
            {
                // Identical compare-and-swap loop for the completion handlers.
                UploadCompletedEventHandler uploadCompletedEventHandler = this.uploadCompleted;
                UploadCompletedEventHandler uploadCompletedEventHandler2;
                do
                {
                    uploadCompletedEventHandler2 = uploadCompletedEventHandler;
                    UploadCompletedEventHandler value2 = (UploadCompletedEventHandler)Delegate.Combine(uploadCompletedEventHandler2, value);
                    uploadCompletedEventHandler = System.Threading.Interlocked.CompareExchange(ref this.uploadCompleted, value2, uploadCompletedEventHandler2);
                }
                while (uploadCompletedEventHandler != uploadCompletedEventHandler2);
            }
            remove
            {
                UploadCompletedEventHandler uploadCompletedEventHandler = this.uploadCompleted;
                UploadCompletedEventHandler uploadCompletedEventHandler2;
                do
                {
                    uploadCompletedEventHandler2 = uploadCompletedEventHandler;
                    UploadCompletedEventHandler value2 = (UploadCompletedEventHandler)Delegate.Remove(uploadCompletedEventHandler2, value);
                    uploadCompletedEventHandler = System.Threading.Interlocked.CompareExchange(ref this.uploadCompleted, value2, uploadCompletedEventHandler2);
                }
                while (uploadCompletedEventHandler != uploadCompletedEventHandler2);
            }
        }


        /// <summary>
        /// Internal, so instances are created only inside this assembly, with the context and
        /// client that the base class keeps for every web service call.
        /// </summary>
        internal NorvovanObjectMaker(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
            // Reset has to run here: it creates globalResult and the lists, and every method
            // appends to globalResult and uses the lists without null checks. uploadPending is
            // still false at this point, so the pending check passes.
            this.Reset();
        }


        // Public properties

        public INorvovanResult GlobalResult
        {
            // Read-only to callers; holds the combined return codes and exceptions since the last
            // Reset.
            get { return this.globalResult; }
        }

        /// <summary>
        /// Required and must be above 0 for CreateObject; UpdateObject does not send it.
        /// </summary>
        public int IdClass { get; set; }
        /// <summary>
        /// Sent by CreateObject and UpdateObject only when not null or empty, so the empty string
        /// set by Reset means the parameter is left out.
        /// </summary>
        public string IdLanguage { get; set; }
        /// <summary>
        /// Always sent, even at the 0 set by Reset.
        /// </summary>
        public int IdStatus { get; set; }
        /// <summary>
        /// Sent as the integer 1 or 0.
        /// </summary>
        public bool FlagPrivate { get; set; }

        /// <summary>
        /// Hidden from COM and changed from outside only through SetAttrValue; the request code
        /// casts it to NorvovanAttrValueList, so it must stay that concrete type.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        protected INorvovanAttrValueList AttrValueList { get; set; }
        /// <summary>
        /// CreateObject and UpdateObject cast these two to NorvovanRecipientEditor and
        /// NorvovanLinkEditor; assigning any other implementation makes those calls fail with
        /// Error_InternalException.
        /// </summary>
        public INorvovanRecipientEditor RecipientEditor { get; set; }
        public INorvovanLinkEditor LinkEditor { get; set; }
        /// <summary>
        /// Replaced with empty lists by each Reset.
        /// </summary>
        public INorvovanTreeNodeLinkList TreeNodeList { get; set; }
        public INorvovanAttributeList TemplateAttributeList { get; set; }

        // Upload files
        protected NorvovanUploadList uploadList;
        /// <summary>
        /// Exposed as the interface type; DoWork walks the concrete list by index, and
        /// AddUploadItem, ClearUploadList and Reset change it only while no upload is pending.
        /// </summary>
        public INorvovanUploadList UploadList { get { return this.uploadList; } }
        /// <summary>
        /// Per-instance busy flag. Set under syncObject by UploadFiles and StartUpload, and cleared
        /// at the end of UploadFiles, on StartUpload's early failures, or in
        /// backgroundUploader_RunWorkerCompleted after the worker finishes.
        /// </summary>
        protected bool uploadPending;
        public bool UploadPending
        {
            get
            {
                // Monitor.Enter with a lockTaken flag is the expanded form of a lock statement:
                // the finally block exits only if the lock was really acquired. Reading under the
                // lock pairs with the locked writes elsewhere.
                bool lockTaken = false;
                bool result;
                try
                {
                    System.Threading.Monitor.Enter(NorvovanObjectMaker.syncObject, ref lockTaken);
                    result = this.uploadPending;
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(NorvovanObjectMaker.syncObject);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Created on the first StartUpload and reused for later ones. UploadFiles sets it to null,
        /// so DoWork and the progress callback treat non-null as a cancellable background run.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundUploader;

        /// <summary>
        /// Restores every property to its empty state and allocates new attribute, recipient, tree
        /// node, link, template and upload lists, so items added before are dropped. Refused while
        /// an upload is pending, since DoWork iterates uploadList during an upload.
        /// </summary>
        public INorvovanResult Reset()
        {
            string functionName = "BririTec.NorvovanObjectMaker.Reset()";

            NorvovanResult result = new NorvovanResult();

            try
            {
                // The goto skips every change; the refusal is still appended to globalResult at
                // outFunction.
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction; 
                }

                this.IdClass = 0;
                this.IdLanguage = "";
                this.IdStatus = 0;
                this.FlagPrivate = false;

                // The lists get the context and client from the base class; the two editors are
                // created without them.
                this.AttrValueList = new NorvovanAttrValueList(this.norvovanContext, this.norvovanClient);
                this.RecipientEditor = new NorvovanRecipientEditor();
                this.TreeNodeList = new NorvovanTreeNodeList(this.norvovanContext, this.norvovanClient);
                this.LinkEditor = new NorvovanLinkEditor();
                this.TemplateAttributeList = new NorvovanAttributeList(this.norvovanContext, this.norvovanClient);
                this.uploadList = new NorvovanUploadList(this.norvovanContext, this.norvovanClient);
                // The new globalResult is made before outFunction, so the Reset result becomes the
                // first entry of the new log rather than the last one of the old log.
                this.globalResult = new NorvovanResult();
                // Puts CreateObject back to sending the non-empty template placeholder.
                this.NoTemplate = false;

            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        // Single exit shared by every path: the result is logged in globalResult and returned,
        // also after an exception.
        outFunction:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Passes the call to AttrValueList after the pending-upload check; the optional data type
        /// defaults to Unknown and is handed on unchanged.
        /// </summary>
        public INorvovanResult SetAttrValue(string columnName_attrName, object attrValue, EnumNorvovanDataType norvovanDataType = EnumNorvovanDataType.Unknown)
        {
            string functionName = "BririTec.NorvovanObjectMaker.SetAttrValue()";

            NorvovanResult result = new NorvovanResult();

            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }

                // The list's result replaces the local one; it must be a NorvovanResult, otherwise
                // the cast throws and the original result records Error_InternalException instead.
                result = (NorvovanResult)this.AttrValueList.SetAttrValue(columnName_attrName, attrValue, norvovanDataType);
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// The cast requires an item of the concrete NorvovanUploadItem type. Any other
        /// implementation throws and is reported as Error_InternalException.
        /// </summary>
        public INorvovanResult AddUploadItem(INorvovanUploadItem uploadItem)
        {
            string functionName = "BririTec.NorvovanObjectMaker.AddUploadItem()";

            NorvovanResult result = new NorvovanResult();

            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }
                this.uploadList.ItemList.Add((NorvovanUploadItem)uploadItem);
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;   
        }

        /// <summary>
        /// Returns nothing, so a caller cannot tell whether the clear was skipped; UploadPending
        /// can be read first.
        /// </summary>
        public void ClearUploadList()
        {
            // Like the other changes to the list, ignored during an upload.
            if (this.UploadPending == false)
                this.uploadList.Clear();
        }
        
        /// <summary>
        /// Sends the current property values to Objects_Add.asp to create a new object and returns
        /// its id through idObject. The properties are not reset afterwards, so a second call sends
        /// the same values again.
        /// </summary>
        public INorvovanResult CreateObject(out int idObject)
        {
            string functionName = "BririTec.NorvovanObjectMaker.CreateObject()";

            NorvovanResult result = new NorvovanResult();
            // Assigned before any check so the out parameter is 0 on every failure path.
            idObject = 0;

            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }          

                // Verify parameters

                Core.NorvovanRequest request = new Core.NorvovanRequest(this);

                // Check required parameters
                if (this.IdClass <= 0)
                {
                    // IdClass is the only required property; the 0 left by Reset fails here with
                    // Error_RequiredParameter naming it.
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_RequiredParameter, functionName, "IdClass");
                    goto outFunction;
                }
                request.SetParameter("IdClass", this.IdClass);

                // Optional parameters are added only when they carry a value, so the request holds
                // no empty language entry.
                if (string.IsNullOrEmpty(this.IdLanguage) == false)
                {
                    request.SetParameter("IdLanguage", this.IdLanguage);
                }
                request.SetParameter("IdStatus", this.IdStatus);
                request.SetParameter("FlagPrivate", this.FlagPrivate ? 1 : 0);

                if (this.NoTemplate)
                {
                    // Add an empty node instead of the xml attribute structure
                    request.SetParameter("TemplateAttribute", "");
                }
                else
                {
                    // Empty xml node instead of the xml attribute structure
                    // to avoid too large recordset for simple objects
                    request.SetParameter("TemplateAttribute", "<Vs/>");
                }
                // The attribute list is passed as the concrete list object rather than as a
                // string.
                request.SetParameter("Attribute", (NorvovanAttrValueList)this.AttrValueList);

                String addLinkList;
                String addLinkListToAdd;
                String addLinkListToRemove;
                ((NorvovanLinkEditor)this.LinkEditor).GetUpdateInfoStrings(out addLinkList, out addLinkListToAdd, out addLinkListToRemove);
                // GetUpdateInfoStrings yields three strings; each is sent under its own parameter
                // only when non-empty, so an untouched editor adds nothing to the request.
                if (string.IsNullOrEmpty(addLinkList) == false)
                {
                    request.SetParameter("LinkList", addLinkList);
                }
                if (string.IsNullOrEmpty(addLinkListToAdd) == false)
                {
                    request.SetParameter("linkListToAdd", addLinkListToAdd);
                }
                if (string.IsNullOrEmpty(addLinkListToRemove) == false)
                {
                    request.SetParameter("linkListToRemove", addLinkListToRemove);
                }


                String addRecipEnum;
                String addRecipEnumToAdd;
                String addRecipEnumToRemove;
                ((NorvovanRecipientEditor)this.RecipientEditor).GetUpdateInfoStrings(out addRecipEnum, out addRecipEnumToAdd, out addRecipEnumToRemove);

                // Recipient strings follow the same rule and go out under the SubjectEnum
                // parameter names.
                if (string.IsNullOrEmpty(addRecipEnum) == false)
                {
                    request.SetParameter("SubjectEnum", addRecipEnum);
                }
                if (string.IsNullOrEmpty(addRecipEnumToAdd) == false)
                {
                    request.SetParameter("SubjectEnumToAdd", addRecipEnumToAdd);
                }
                if (string.IsNullOrEmpty(addRecipEnumToRemove) == false)
                {
                    request.SetParameter("SubjectEnumToRemove", addRecipEnumToRemove);
                }

                Core.NorvovanResponse response;
                // Call Web Service
                string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Objects_Add.asp";
                // The client's result replaces the local one and carries any transport or server
                // error; request is passed by ref, so the client may change it.
                result = (NorvovanResult)this.norvovanClient.ParseResponse(url, ref request, out response);

                // On error idObject stays 0. Otherwise the id is read from the first IdObject
                // element anywhere in the response XML; a missing node or non-numeric text throws,
                // lands in the catch and also leaves idObject at 0.
                if (result.HasErrors)
                {
                    goto outFunction;
                }

                // status
                idObject = int.Parse(response.XmlDoc.SelectSingleNode("//IdObject").InnerText);
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Like CreateObject, but edits an existing object through Object_SaveEx.asp: IdClass and
        /// the template parameter are not sent, and the caller supplies the object id.
        /// </summary>
        public INorvovanResult UpdateObject(int idObject)
        {
            string functionName = "BririTec.NorvovanObjectMaker.UpdateObject()";

            NorvovanResult result = new NorvovanResult();

            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }    

                // Ids must be positive; 0 or a negative id fails before any request with
                // Error_InvalidParameter carrying the bad value as text, e.g. -3.
                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdObject", idObject.ToString());
                    goto outFunction;
                }

                Core.NorvovanRequest request = new Core.NorvovanRequest(this);

                // Set parameters
                request.SetParameter("IdObject", idObject);

                if (string.IsNullOrEmpty(this.IdLanguage) == false)
                {
                    request.SetParameter("IdLanguage", this.IdLanguage);
                }
                request.SetParameter("IdStatus", this.IdStatus);
                request.SetParameter("FlagPrivate", this.FlagPrivate ? 1 : 0);
                // The attribute list is sent on every update together with IdStatus and
                // FlagPrivate, so values left by Reset (status 0, not private) are sent too.
                request.SetParameter("Attribute", (NorvovanAttrValueList)this.AttrValueList);

                String addLinkList;
                String addLinkListToAdd;
                String addLinkListToRemove;
                ((NorvovanLinkEditor)this.LinkEditor).GetUpdateInfoStrings(out addLinkList, out addLinkListToAdd, out addLinkListToRemove);
                if (string.IsNullOrEmpty(addLinkList) == false)
                {
                    request.SetParameter("LinkList", addLinkList);
                }
                if (string.IsNullOrEmpty(addLinkListToAdd) == false)
                {
                    request.SetParameter("linkListToAdd", addLinkListToAdd);
                }
                if (string.IsNullOrEmpty(addLinkListToRemove) == false)
                {
                    request.SetParameter("linkListToRemove", addLinkListToRemove);
                }


                String addRecipEnum;
                String addRecipEnumToAdd;
                String addRecipEnumToRemove;
                ((NorvovanRecipientEditor)this.RecipientEditor).GetUpdateInfoStrings(out addRecipEnum, out addRecipEnumToAdd, out addRecipEnumToRemove);

                if (string.IsNullOrEmpty(addRecipEnum) == false)
                {
                    request.SetParameter("SubjectEnum", addRecipEnum);
                }
                if (string.IsNullOrEmpty(addRecipEnumToAdd) == false)
                {
                    request.SetParameter("SubjectEnumToAdd", addRecipEnumToAdd);
                }
                if (string.IsNullOrEmpty(addRecipEnumToRemove) == false)
                {
                    request.SetParameter("SubjectEnumToRemove", addRecipEnumToRemove);
                }

                Core.NorvovanResponse response;
                // Call Web Service
                string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Object_SaveEx.asp";
                // Nothing is read from the response; success depends only on the client's result.
                result = (NorvovanResult)this.norvovanClient.ParseResponse(url, ref request, out response);

                if (result.HasErrors)
                {
                    goto outFunction;
                }
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;
        }    

        /// <summary>
        /// Upload files (synchronous, return once upload has finished)
        /// </summary>
        /// <param name="idObject"></param>
        /// <param name="uploadInfo"></param>
        public INorvovanResult UploadFiles(int idObject, out INorvovanUploadInfo uploadInfo)
        {
            // Runs the whole upload on the calling thread and returns once every file is done.
            // uploadInfo is created before the try, so the out parameter is set even when the call
            // is refused.
            string functionName = "BririTec.NorvovanObjectMaker.UploadFiles()";

            NorvovanResult result = new NorvovanResult();
            uploadInfo = new NorvovanUploadInfo(norvovanContext, norvovanClient, idObject);

            try
            {
                // Check and set happen under one lock, so of two concurrent callers only one sees
                // the flag clear and goes on.
                lock (syncObject)
                {
                    if (this.uploadPending)
                    {
                        result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                        // Jumps past the flag reset below, because the flag belongs to the upload
                        // already running.
                        goto outUploadAlreadyPending;
                    }
                    this.uploadPending = true;
                }

                // From here on every exit passes through outFunction, which clears the flag this
                // call set.
                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdObject", idObject.ToString());
                    goto outFunction;
                }
                
                // Dropping the worker makes DoWork skip its cancellation check and the progress
                // callback ignore CancellationPending, so StopUpload has no effect on this run;
                // the next StartUpload builds a new worker.
                this.backgroundUploader = null;
                System.ComponentModel.DoWorkEventArgs e = new System.ComponentModel.DoWorkEventArgs(uploadInfo);
                // DoWork is called directly with a hand-made DoWorkEventArgs whose Argument is
                // uploadInfo; the completion handler is not involved, so UploadCompletedEvent is
                // not raised.
                this.backgroundUploader_DoWork(null, e);

                // DoWork stores uploadInfo in e.Result, so the returned result is the summary
                // built in uploadInfo.uploadResult; per-file details are in each item's
                // uploadResult and in globalResult.
                result = ((NorvovanUploadInfo)(e.Result)).uploadResult;
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        // Reached on success, on a bad id and after exceptions; clearing the flag under the lock
        // makes the object usable again.
        outFunction:
            lock (syncObject)
            {
                this.uploadPending = false;
            }
        // Appends for every path, including the refusal, which is the only one that skips the flag
        // reset.
        outUploadAlreadyPending:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Start upload asynchronously
        /// </summary>
        /// <param name="idObject"></param>
        /// <returns>true if start process success, error otherwise</returns>
        public INorvovanResult StartUpload(int idObject)
        {
            // Starts the upload on a BackgroundWorker and returns at once; the result only tells
            // whether the start succeeded, and the upload's own outcome arrives through
            // UploadCompletedEvent.
            string functionName = "BririTec.NorvovanObjectMaker.UploadFiles()";

            NorvovanResult result = new NorvovanResult();

            try
            {
                // Same atomic check-and-set as in UploadFiles.
                lock (syncObject)
                {
                    if (this.uploadPending)
                    {
                        result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                        // When another upload holds the flag, outFunction returns without touching
                        // it.
                        goto outFunction;
                    }
                    this.uploadPending = true;
                }

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdObject", idObject.ToString());
                    // Failures after the flag was set go to outInternalProcessingError, which
                    // clears it again.
                    goto outInternalProcessingError;
                }

                // Unlike UploadFiles, an empty list is refused here with a warning before any
                // worker starts, so no completion event follows.
                if (this.uploadList.ItemCount == 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Warning_NoFileToUpload, functionName);
                    goto outInternalProcessingError;
                }

                // The worker is built once and its handlers attached once, so reusing it never
                // subscribes DoWork or RunWorkerCompleted twice.
                if (this.backgroundUploader == null)
                {
                    
                    this.backgroundUploader = new System.ComponentModel.BackgroundWorker();
                    // Progress goes through UploadProgressEvent instead of ReportProgress;
                    // cancellation is enabled so that StopUpload's CancelAsync sets
                    // CancellationPending.
                    this.backgroundUploader.WorkerReportsProgress = false;
                    this.backgroundUploader.WorkerSupportsCancellation = true;
                    this.backgroundUploader.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundUploader_DoWork);
                    this.backgroundUploader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundUploader_RunWorkerCompleted);
                }
                else
                {
                    // Covers a worker from the previous run that has not finished although the
                    // flag is clear; RunWorkerAsync throws on a busy worker.
                    if (this.backgroundUploader.IsBusy == true)
                    {
                        result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                        goto outInternalProcessingError;
                    }
                }

                NorvovanUploadInfo uploadInfo = new NorvovanUploadInfo(norvovanContext, norvovanClient, idObject);
                // DoWork runs on a thread-pool thread with uploadInfo as e.Argument. The flag
                // stays set past outFunction and is cleared by RunWorkerCompleted.
                this.backgroundUploader.RunWorkerAsync(uploadInfo);
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        // Shared by the refusal and by the successful start, neither of which clears the flag.
        outFunction:
            this.globalResult.Append(result);
            return result;

        // Early-failure exit: clears the flag set above, then logs and returns like outFunction.
        outInternalProcessingError:
            lock (syncObject)
            {
                this.uploadPending = false;
            }
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Only requests cancellation and returns at once; DoWork stops before the next file, and
        /// the progress callback sets the abort flag for the file in progress. Does nothing when
        /// there is no worker or it is idle, which includes every UploadFiles run.
        /// </summary>
        public void StopUpload()
        {
            if (this.backgroundUploader != null)
            {
                if (this.backgroundUploader.IsBusy)
                {
                    this.backgroundUploader.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Deletes one document of an object through Documents_Delete.asp; both ids must be
        /// positive.
        /// </summary>
        public INorvovanResult DeleteDoc(int idObject, int idDoc)
        {
            String functionName = "BririTec.NorvovanObjectMaker.DeleteDoc()";

            NorvovanResult result = new NorvovanResult();

            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }             

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdObject", idObject.ToString());
                    goto outFunction;
                }

                if (idDoc <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdDoc", idDoc.ToString());
                    goto outFunction;
                }

                Core.NorvovanRequest request = new Core.NorvovanRequest(this);
                request.SetParameter("IdObject", idObject);
                // The document is chosen by a search expression, e.g. idDoc 42 gives IdDoc=42.
                request.SetParameter("SearchExpression", "IdDoc=" + idDoc.ToString());

                Core.NorvovanResponse response;
                // Call Web Service
                string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Documents_Delete.asp";
                result = (NorvovanResult)this.norvovanClient.ParseResponse(url, ref request, out response);

                if (result.HasErrors)
                {
                    goto outFunction;
                }

            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Deletes an object with both link checks turned off, the same request
        /// DeleteObjectWithLinkCheck sends when both of its flags are true.
        /// </summary>
        public INorvovanResult DeleteObject(int idObject)
        {
            String functionName = "BririTec.NorvovanObjectMaker.DeleteObject()";

            NorvovanResult result = new NorvovanResult();

            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdObject", idObject.ToString());
                    goto outFunction;
                }

                Core.NorvovanRequest request = new Core.NorvovanRequest(this);
                request.SetParameter("IdObject", idObject);
                request.SetParameter("CheckLinkage", 0);
                request.SetParameter("CheckLink", 0);

                Core.NorvovanResponse response;
                // Call Web Service
                string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Object_Delete.asp";
                result = (NorvovanResult)this.norvovanClient.ParseResponse(url, ref request, out response);

                if (result.HasErrors)
                {
                    goto outFunction;
                }

                // The first ObjectDeletion element of the response decides: 1 means deleted, any
                // other integer adds Warning_ObjectNotDeleted, and a missing node or non-numeric
                // text throws into the catch.
                bool objectDeleted = int.Parse(response.XmlDoc.SelectSingleNode("//ObjectDeletion").InnerText) == 1 ;

                if (objectDeleted ==false)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Warning_ObjectNotDeleted, functionName);
                    goto outFunction;
                }
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Like DeleteObject, but the caller chooses which link checks the server runs and learns
        /// through objectDeleted whether the object is gone; objectDeleted is false on every
        /// failure path.
        /// </summary>
        public INorvovanResult DeleteObjectWithLinkCheck(int idObject, bool deleteIfAttrListObject, bool deleteIfLinkedObject, out bool objectDeleted)
        {
            String functionName = "BririTec.NorvovanObjectMaker.DeleteObjectWithLinkCheck()";

            NorvovanResult result = new NorvovanResult();
            objectDeleted = false;
            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdObject", idObject.ToString());
                    goto outFunction;
                }

                Core.NorvovanRequest request = new Core.NorvovanRequest(this);
                request.SetParameter("IdObject", idObject);
                // The flags are inverted: true sends 0 and false sends 1, e.g.
                // deleteIfAttrListObject false with deleteIfLinkedObject true gives CheckLinkage 1
                // and CheckLink 0.
                request.SetParameter("CheckLinkage", deleteIfAttrListObject ? 0 : 1);
                request.SetParameter("CheckLink", deleteIfLinkedObject ? 0 : 1);

                Core.NorvovanResponse response;
                // Call Web Service
                string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Object_Delete.asp";
                result = (NorvovanResult)this.norvovanClient.ParseResponse(url, ref request, out response);

                if (result.HasErrors)
                {
                    goto outFunction;
                }

                // Same test as in DeleteObject, but the outcome is also handed back to the caller.
                objectDeleted = int.Parse(response.XmlDoc.SelectSingleNode("//ObjectDeletion").InnerText) == 1;

                if (objectDeleted == false)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Warning_ObjectNotDeleted, functionName);
                    goto outFunction;
                }
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Runs an action on an object through Object_ChangeStatusByAction.asp, taking the action
        /// id and flags from actionNotify; actionExecuted reports what the server did and is false
        /// on every early exit.
        /// </summary>
        public INorvovanResult ChangeStatusByAction(int idObject, INorvovanActionNotify actionNotify, out bool actionExecuted)
        {
            String functionName = "BririTec.NorvovanObjectMaker.ChangeStatusByAction()";

            NorvovanResult result = new NorvovanResult();
            actionExecuted = false;

            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdObject", idObject.ToString());
                    goto outFunction;
                }

                Core.NorvovanRequest request = new Core.NorvovanRequest(this);
                request.SetParameter("IdObject", idObject);
                request.SetParameter("IdAction", actionNotify.IdAction);
                // IgnoreError is always 0; callers cannot change it.
                request.SetParameter("IgnoreError", 0);
                request.SetParameter("SkipAction", actionNotify.SkipAction ? 1 : 0);
                // SkipNotify wins over AlwaysNotify: SkipNotify true sends 1; otherwise
                // AlwaysNotify true sends 2 and false sends 0, so both flags true still send 1.
                if (actionNotify.SkipNotify == true)
                {
                    request.SetParameter("SkipNotify", 1);
                }
                else
                {
                    request.SetParameter("SkipNotify", actionNotify.AlwaysNotify ? 2 : 0);
                }
                // The CheckObjectUnlock parameter is fed from the CheckObjectLock flag.
                request.SetParameter("CheckObjectUnlock", actionNotify.CheckObjectLock ? 1 : 0);

                Core.NorvovanResponse response;
                // Call Web Service
                string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Object_ChangeStatusByAction.asp";
                result = (NorvovanResult)this.norvovanClient.ParseResponse(url, ref request, out response);

                if (result.HasErrors)
                {
                    goto outFunction;
                }

                // actionExecuted is taken from the ActionExecuted item of the response, read only
                // after an error-free call.
                response.GetSoapItem("ActionExecuted", out actionExecuted, true);
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Asks the server to send notifications for the object through Object_Notify.asp; only the
        /// object id is sent.
        /// </summary>
        public INorvovanResult SendNotify(int idObject)
        {
            String functionName = "BririTec.NorvovanObjectMaker.SendNotify()";

            NorvovanResult result = new NorvovanResult();

            try
            {
                if (this.UploadPending)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidOperationDuringFileUpload, functionName);
                    goto outFunction;
                }

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, functionName, "IdObject", idObject.ToString());
                    goto outFunction;
                }

                Core.NorvovanRequest request = new Core.NorvovanRequest(this);
                request.SetParameter("IdObject", idObject);

                Core.NorvovanResponse response;
                // Call Web Service
                string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Object_Notify.asp";
                result = (NorvovanResult)this.norvovanClient.ParseResponse(url, ref request, out response);

                if (result.HasErrors)
                {
                    goto outFunction;
                }
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        outFunction:
            this.globalResult.Append(result);
            return result;
        }

        /// <summary>
        /// Read only by CreateObject, where true sends an empty TemplateAttribute; Reset sets it
        /// back to false.
        /// </summary>
        public bool NoTemplate { get; set; }

        // Inner functions
        #region Multithreaded file uploader


        private void backgroundUploader_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Shared by both upload paths: called directly by UploadFiles with no worker, or run
            // on the worker started by StartUpload. It loads the upload list into uploadInfo,
            // uploads each item in order through backgroundUploader_UploadFile, tracks byte totals
            // and leaves the outcome in uploadInfo.uploadResult.
            string functionName = "BririTec.NorvovanObjectMaker.backgroundUploader_DoWork()";

            NorvovanUploadInfo uploadInfo = (NorvovanUploadInfo)e.Argument;

            // Set before anything can return, so both callers can always read uploadInfo back from
            // e.Result.
            e.Result = uploadInfo;

            int sumDocUploadedSize;

            NorvovanResult result;

            // LoadUploadList reads this.uploadList into uploadInfo; on errors its result becomes
            // the whole outcome and nothing is uploaded.
            result = uploadInfo.LoadUploadList(this.uploadList);
            if (result.HasErrors)
            {
                uploadInfo.uploadResult = result;               
                return;
            }

            // Upload file
            if (uploadInfo.TotalFiles == 0)
            {
                // Set result if did not actually upload a file
                uploadInfo.uploadResult.AddReturnCode(EnumNorvovanReturnCode.Warning_NoFileToUpload, functionName);
                return;
            }

            bool hasErrors = false;
            bool hasWarnings = false;
            // The loop indexes this.uploadList itself, which the pending checks in AddUploadItem,
            // ClearUploadList and Reset keep those methods from changing meanwhile. A failed file
            // does not stop the loop; only cancellation or an exception does.
            for (int i = 0; i < this.uploadList.ItemCount; i++)
            {
                try
                {
                    // Check if should abort
                    if (this.backgroundUploader != null)
                    {
                        // Only a worker run can be cancelled, and only between files here; a file
                        // already in progress is stopped through the progress callback instead.
                        // Error_OperationAborted is added only while operationAborted is still
                        // false.
                        if (this.backgroundUploader.CancellationPending)
                        {
                            if (uploadInfo.operationAborted == false)
                            {
                                uploadInfo.uploadResult.AddReturnCode(EnumNorvovanReturnCode.Error_OperationAborted, functionName);
                                uploadInfo.operationAborted = true;
                            }
                            return;
                        }
                    }

                    // 1-based: the third item (i = 2) reports 3.
                    uploadInfo.currentFileNumber = i + 1;
                    uploadInfo.currentUploadItem = (NorvovanUploadItem)this.uploadList.GetItem(i);

                    // Snapshot of the total before this file, used after the upload to set the
                    // total exactly.
                    sumDocUploadedSize = uploadInfo.totalBytesUploaded;
                    uploadInfo.currentBytesToUpload = (int)new FileInfo(uploadInfo.currentUploadItem.FilePath).Length;
                    // Reset for each file because the progress callback adds byteUploaded minus
                    // currentBytesUploaded to the total.
                    uploadInfo.currentBytesUploaded = 0;

                    // Start upload
                    result = this.backgroundUploader_UploadFile(uploadInfo);
                    // Errors and warnings of single files are only collected here; the file's own
                    // codes go to its item and to globalResult inside
                    // backgroundUploader_UploadFile.
                    if (result.HasErrors==true)
                    {
                        hasErrors = true;
                    }
                    if (result.HasWarnings == true)
                    {
                        hasWarnings = true;
                    }

                    // The total becomes the snapshot plus the file's full size whatever the
                    // callback counted, so it ends at the same place on success, failure or abort.
                    // With files of 100 and 300 bytes (TotalBytes 400) the total is 100 after the
                    // first, 25 percent, and 400 after the second, 100 percent.
                    uploadInfo.totalBytesUploaded = sumDocUploadedSize + uploadInfo.currentBytesToUpload;
                    uploadInfo.totalUploadProgress = (int)(Math.Floor(uploadInfo.totalBytesUploaded * 100d / uploadInfo.TotalBytes));

                    // Only files whose result has no errors are counted, so a file that produced
                    // only warnings, such as a failed local delete, still counts.
                    if (result.HasErrors == false)
                    {
                        // Count number of uploaded docs
                        uploadInfo.totalFilesUploaded++;
                    }
                }
                catch (Exception exception)
                {
                    // An exception here, for example from reading the file size, ends the whole
                    // upload: the remaining files are skipped and the summary codes below are not
                    // added.
                    result = new NorvovanResult();
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                    result.AddException(exception);
                    uploadInfo.uploadResult.Append(result);

                    return;
                }

            }

            // Summary codes go on top of anything already in uploadResult; with a mix of failing
            // and warning files both codes are added.
            if (hasErrors == true)
            {
                uploadInfo.uploadResult.AddReturnCode(EnumNorvovanReturnCode.Error_WhileUploading, functionName);
            }
            if (hasWarnings == true)
            {
                uploadInfo.uploadResult.AddReturnCode(EnumNorvovanReturnCode.Warning_WhileUploading, functionName);
            }
        }

        /// <summary>
        /// Runs when the worker finishes, whether it returned early, was cancelled or ran through
        /// every file. The flag is cleared before the completion handler is raised, so the handler
        /// may start another upload or call any other method of this object without getting
        /// Error_InvalidOperationDuringFileUpload. e.Result is the NorvovanUploadInfo that DoWork
        /// stored first thing, so it is never left unset by an early return.
        /// </summary>
        protected void backgroundUploader_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that called RunWorkerAsync when that
            // thread has a synchronization context, otherwise on a pool thread.
            lock (syncObject)
            {
                this.uploadPending = false;
            }

            // Detect completion
            if (this.uploadCompleted != null)
            {
                // Subscribers get the same uploadInfo object the progress events saw, now holding
                // the final totals and uploadResult.
                uploadCompleted((NorvovanUploadInfo)e.Result);
            }
        }

        /// <summary>
        /// Uploads the single item in uploadInfo.CurrentUploadItem: builds the form fields for its
        /// upload type, checks the document out first when an existing file is replaced, sends the
        /// file through the client's UploadFile and stores the new document id. The result is added
        /// to the item's own uploadResult and to globalResult before DoWork receives it.
        /// </summary>
        protected NorvovanResult backgroundUploader_UploadFile(NorvovanUploadInfo uploadInfo)
        {
            String functionName = "BririTec.NorvovanObjectMaker.UpdateObject()";

            NorvovanResult result = new NorvovanResult();

            NorvovanUploadItem uploadItem = null;

            try
            {
                // A missing item is reported as Error_RequiredParameter without touching any
                // item's result, since uploadItem is still null at outFunction.
                if (uploadInfo.CurrentUploadItem == null)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_RequiredParameter, functionName, "CurrentUploadItem");
                    goto outFunction;
                }

                uploadItem = (NorvovanUploadItem)uploadInfo.CurrentUploadItem;
                // The item's result is replaced on each attempt, so it reflects only the latest
                // upload of that item.
                uploadItem.uploadResult = new NorvovanResult();

                // Check if file exists
                if (File.Exists(uploadItem.FilePath) == false)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_FileNotFound, functionName, uploadItem.FilePath);
                    goto outFunction;
                }

                // A blank FileName falls back to the name part of the path, e.g. a path ending in
                // reports\a.pdf sends a.pdf.
                String fileName = uploadItem.FileName;
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    fileName = Path.GetFileName(uploadItem.FilePath);
                }

                // Relative path, handed to the client as TargetUrl below rather than prefixed with
                // NorvovanBaseUrl like the other calls.
                String targetURL = "/Norvovan/System/WebServices/Documents_Add.asp";

                // Store checkin params
                NameValueCollection postAdditionalParameters = new NameValueCollection();
                // Form fields sent along with the file; IdObject, FileName, FileDescr and FileType
                // are always present.
                postAdditionalParameters.Add("IdObject", uploadInfo.IdObject.ToString());
                postAdditionalParameters.Add("FileName", fileName);
                postAdditionalParameters.Add("FileDescr", uploadItem.FileDescr);
                postAdditionalParameters.Add("FileType", Helpers.EnumAttrValueAttribute.GetValue<EnumNorvovanFileType, String>(uploadItem.FileType, "file", true));
                // The three optional properties are skipped only when null, so an empty string is
                // still sent.
                if (uploadItem.FileProp1 != null)
                    postAdditionalParameters.Add("FileProp1", uploadItem.FileProp1);
                if (uploadItem.FileProp2 != null)
                    postAdditionalParameters.Add("FileProp2", uploadItem.FileProp2);
                if (uploadItem.FileProp3 != null)
                    postAdditionalParameters.Add("FileProp3", uploadItem.FileProp3);
                postAdditionalParameters.Add("ContentTypeXML", "1");


                // Auto means the field is left out; an item value of 0 or above replaces it, and
                // the version cases below may still force AppendAlways.
                EnumNorvovanUploadAllowDuplicate allowDuplicate = EnumNorvovanUploadAllowDuplicate.Auto;
                if (uploadItem.AllowDuplicate >= 0)
                {
                    allowDuplicate = uploadItem.AllowDuplicate;
                }

                // Old file creation = no version creation
                EnumNorvovanUploadType uploadType = uploadItem.UploadType;
                // Without an existing document (IdDoc 0) every type except BarcodeUpload becomes
                // Append, e.g. an OverrideFileOnly item with IdDoc 0 is sent with IdDoc 0 and its
                // Version and Release.
                if ((uploadItem.IdDoc == 0) && (uploadType != EnumNorvovanUploadType.BarcodeUpload))
                {
                    uploadType = EnumNorvovanUploadType.Append;
                }

                // Manage different upload types
                switch (uploadType)
                {

                    case EnumNorvovanUploadType.Append:             // Append new version to specified doc
                        postAdditionalParameters.Add("IdDoc", "0");
                        postAdditionalParameters.Add("Version", uploadItem.Version.ToString());
                        postAdditionalParameters.Add("Release", uploadItem.Release.ToString());
                        break;

                    case EnumNorvovanUploadType.OverrideFileOnly:               // Override main file for specified doc, keep version information
                        postAdditionalParameters.Add("IdDoc", uploadItem.IdDoc.ToString());
                        postAdditionalParameters.Add("Replace", "2"); // Only this value is supported by norvovan kernel, v 14.x
                        break;

                    case EnumNorvovanUploadType.RestoreFile:               // Restore main doc file from version DB
                        postAdditionalParameters.Add("IdDoc", uploadItem.IdDoc.ToString());
                        postAdditionalParameters.Add("Replace", "3"); // Only this value is supported by norvovan kernel, v 14.x
                        break;

                    case EnumNorvovanUploadType.OverrideFileAndVersion:              // Override specified version of specified doc
                        postAdditionalParameters.Add("IdDoc", uploadItem.IdDoc.ToString());

                        // Both version types need a positive IdVersion, otherwise the item fails
                        // with Error_RequiredParameter before any request is made; when present,
                        // AppendAlways overrides the item's AllowDuplicate.
                        if (uploadItem.IdVersion > 0)
                        {
                            allowDuplicate = EnumNorvovanUploadAllowDuplicate.AppendAlways;
                            postAdditionalParameters.Add("IdVersion", uploadItem.IdVersion.ToString());
                            postAdditionalParameters.Add("Version", uploadItem.Version.ToString());
                            postAdditionalParameters.Add("Release", uploadItem.Release.ToString());
                            postAdditionalParameters.Add("Replace", "2"); // Only this value is supported by norvovan kernel, v 14.x
                            if (uploadItem.Option_SetAsCurrentVersion == true)
                            {
                                postAdditionalParameters.Add("FlagCurrentVersion", "1");
                            }
                        }
                        else
                        {
                            result.AddReturnCode(EnumNorvovanReturnCode.Error_RequiredParameter, functionName, "IdVersion");
                            goto outFunction;
                        }
                        break;

                    case EnumNorvovanUploadType.NewVersion:   // New version of specified doc
                        postAdditionalParameters.Add("IdDoc", uploadItem.IdDoc.ToString());

                        // Same rule as the case above; this case differs in sending Replace 0.
                        if (uploadItem.IdVersion > 0)
                        {
                            allowDuplicate = EnumNorvovanUploadAllowDuplicate.AppendAlways;
                            postAdditionalParameters.Add("IdVersion", uploadItem.IdVersion.ToString());
                            postAdditionalParameters.Add("Version", uploadItem.Version.ToString());
                            postAdditionalParameters.Add("Release", uploadItem.Release.ToString());
                            postAdditionalParameters.Add("Replace", "0");
                            if (uploadItem.Option_SetAsCurrentVersion == true)
                            {
                                postAdditionalParameters.Add("FlagCurrentVersion", "1");
                            }
                        }
                        else
                        {
                            result.AddReturnCode(EnumNorvovanReturnCode.Error_RequiredParameter, functionName, "IdVersion");
                            goto outFunction;
                        }
                        break;

                    // BarcodeUpload keeps its type even with IdDoc 0 and sends no IdDoc; a fresh
                    // GUID is generated for every upload, and the file goes to a different page.
                    case EnumNorvovanUploadType.BarcodeUpload:

                        // Assign a unique id to be able to retreive barcodes
                        postAdditionalParameters.Add("GUID", System.Guid.NewGuid().ToString());
                        targetURL = "/Norvovan/System/Barcode_Documents_Add.asp";
                       
                        break;
                }

                // Sent as the enum's integer value.
                if (allowDuplicate != EnumNorvovanUploadAllowDuplicate.Auto)
                {
                    postAdditionalParameters.Add("AllowDuplicate", ((int)allowDuplicate).ToString());
                }

                // Call EditFile to checkout file when required before saving it
                switch (uploadItem.UploadType)
                {

                    // Only the three types that replace an existing file check the document out
                    // through Document_EditFile.asp; the other types go straight to the upload.
                    case EnumNorvovanUploadType.OverrideFileOnly:               // Override main file for specified doc, keep version information
                    case EnumNorvovanUploadType.OverrideFileAndVersion:              // Override specified version of specified doc
                    case EnumNorvovanUploadType.RestoreFile:               // Restore main doc file from version DB
                        // Checkout doc (required before update it)
                        Core.NorvovanRequest request = new Core.NorvovanRequest(this);
                        Core.NorvovanResponse response = new Core.NorvovanResponse();
                        try
                        {
                            request.SetParameter("IdObject", uploadInfo.IdObject);
                            request.SetParameter("IdDoc", uploadItem.IdDoc.ToString());
                            request.SetParameter("LocalPath", "");

                            // Call Web Service
                            string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Document_EditFile.asp";
                            // A failed checkout stops the item before any bytes are sent.
                            result = (NorvovanResult)this.norvovanClient.ParseResponse(url, ref request, out response);

                            if (result.HasErrors)
                            {
                                goto outFunction;
                            }
                        }
                        catch (Exception exception)
                        {
                            // An exception during checkout is reported as Error_DocumentUnlock
                            // rather than Error_InternalException.
                            result.AddReturnCode(EnumNorvovanReturnCode.Error_DocumentUnlock, functionName);
                            result.AddException(exception);
                            goto outFunction;
                        }
                        
                        break;
                }
                // Passed by ref; the client's value is stored on the item only when the upload has
                // no errors.
                Int32 idDoc = 0;

                // Upload settings for the client: the full local path and the relative target
                // page.
                NameValueCollection uploadParameters = new NameValueCollection();
                uploadParameters.Add("FileName", uploadItem.FilePath);
                uploadParameters.Add("TargetUrl", targetURL);

                // The anonymous method is the client's progress callback; it updates the counters
                // in uploadInfo, raises UploadProgressEvent and returns the abort decision through
                // bAbort.
                result = this.norvovanClient.UploadFile(uploadInfo.IdObject, ref idDoc, uploadItem.FilePath, uploadParameters, postAdditionalParameters,
                    delegate(int progressPercentage, int byteUploaded, ref bool bAbort)
                    {

                        // bAbort starts false on every call, so only this call's subscribers and
                        // cancellation state decide it.
                        bool abortAll = false;
                        bAbort = false;

                        // Sum of all files: byteUploaded counts this file's bytes so far.
                        uploadInfo.totalBytesUploaded += byteUploaded - uploadInfo.currentBytesUploaded;
                        // Example: with 300 bytes counted before this file and TotalBytes 400,
                        // reports of 40 and then 100 bytes raise the total to 340 and then 400,
                        // that is 85 and then 100 percent.
                        uploadInfo.currentBytesUploaded = byteUploaded;
                        uploadInfo.currentUploadProgress = progressPercentage;
                        uploadInfo.totalUploadProgress = (int)(Math.Floor(uploadInfo.totalBytesUploaded * 100d / uploadInfo.TotalBytes));

                        // Call user defined callback
                        if (this.uploadProgress != null)
                        {
                            // Subscribers run inside the client's upload call and may set bAbort
                            // to stop this file, or abortAll.
                            this.uploadProgress(uploadInfo, ref bAbort, ref abortAll);
                        }

                        // abortAll or a pending worker cancellation forces bAbort; during
                        // UploadFiles there is no worker, so only the subscriber's flags count.
                        if ((abortAll == true) || ((this.backgroundUploader != null) && (this.backgroundUploader.CancellationPending == true)))
                        {
                            bAbort = true;
                        }
                        if (bAbort == true)
                        {
                            // Once any callback aborts, operationAborted stays set for the rest of
                            // the run.
                            uploadInfo.operationAborted = true;
                        }
                    }
                 );

                // Only on success are the new document id and the uploaded flag stored on the
                // item, where a caller can read them from UploadList afterwards.
                if (result.NoErrors == true)
                {

                    uploadItem.IdDoc = idDoc;
                    uploadItem.isUploaded= true;
                    if (uploadItem.Option_DeleteFileAfterUpload == true)
                    {
                        // Delete file after successfull upload
                        try
                        {
                            File.Delete(uploadItem.FilePath);
                        }
                        catch (Exception exception)
                        {
                            // A failed delete is only a warning: the upload stays successful and
                            // DoWork still counts the file.
                            result.AddReturnCode(EnumNorvovanReturnCode.Warning_FileNotDeleted, functionName, uploadItem.FilePath);
                            result.AddException(exception);
                            goto outFunction;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, functionName);
                result.AddException(exception);
            }
        // Every path ends here, including the version and checkout failures.
        outFunction:

            if (uploadItem != null)
            {
                // uploadItem is null only when CurrentUploadItem was missing; otherwise the item
                // keeps its own copy of the outcome.
                uploadItem.uploadResult.Append(result);
            }
            // Each file's result is logged here; UploadFiles later appends the run's summary to
            // globalResult as well.
            this.globalResult.Append(result);
            return result;

        }


        protected delegate bool UploadProgressHandler(NorvovanUploadInfo uploadInfo);


        #endregion
    }
}
