/*
 * Fetches one page of subjects (users, groups and, optionally, roles) from a remote web service
 * and keeps them in memory for COM callers. Reset clears the query settings and the item list.
 * GetPage builds a request whose search expression leaves out the unselected subject kinds, sends
 * it through the client, and turns each returned XML row into a NorvovanSubject. ItemCount,
 * GetItem and GetAdoRecordset then read that list. Within this class ItemList is created only in
 * Reset, so Reset has to run before the list is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using BririTec.Core;
using BririTec.COM;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using ADODB;
using System.Net.Http;
namespace BririTec.NET {
	//================================================================================
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(INorvovanSubjectSelector))]
	[Guid("4C05A197-A5EF-47DB-8348-1BB12A3596EB")]
	public class NorvovanSubjectSelector : NorvovanBaseSelector, INorvovanSubjectSelector {

		//--------------------------------------------------------------------------------
		protected List<NorvovanSubject> ItemList;

		//--------------------------------------------------------------------------------
		internal NorvovanSubjectSelector (NorvovanContext norvovanContext,NorvovanClient norvovanClient) : base(norvovanContext,norvovanClient) {
			;
		}

		//--------------------------------------------------------------------------------
		public bool SelectUser { get; set; }

		//--------------------------------------------------------------------------------
		public bool SelectGroup { get; set; }

		//--------------------------------------------------------------------------------
		public bool SelectRole { get; set; }

		//--------------------------------------------------------------------------------
		public override void Reset(bool fullReset) {

			// Clears the query settings. A PageSize of 0 is sent to the service as it is.
			SearchExpression="";
			PageExpression="";
			OrderBy="";
			PageSize=0;

			// Creates the list on first use and reuses it after that, so callers holding this
			// selector see the same list.
			if (ItemList==null) {
				ItemList=new List<NorvovanSubject>();
			} else {
				ItemList.Clear();
			}

			// A full reset restores the default kinds: users and groups on, roles off.
			if (fullReset) {
				SelectUser=true;
				SelectGroup=true;
				SelectRole=false;
			}
		}

		//--------------------------------------------------------------------------------
		public int ItemCount {
			get {
				// Relies on ItemList having been created by Reset.
				return ItemList.Count;
			}
		}

		//--------------------------------------------------------------------------------
		public INorvovanSubject GetItem(int pos) {
			// An out-of-range position, such as -1 or ItemCount, returns null instead of throwing.
			try {
				return ItemList[pos];
			} catch {
				return null;
			}
		}

		//--------------------------------------------------------------------------------
		public override INorvovanResult GetPage(int pageNumber) {
			const string XmlMethod="BririTec.NorvovanSubjectSelector.GetPage()";
			NorvovanResult result=new NorvovanResult();

			try {

				// Paging state and items are cleared first, so a failed request leaves an empty
				// page with zero counts rather than stale data.
				queryIdSubject=0;
				recordCount=0;
				pageCount=0;
				this.pageNumber=0;
				ItemList.Clear();


				NorvovanRequest norvovanRequest=new NorvovanRequest(this);


				string sSearchExpression=SearchExpression;
				// A whitespace-only expression is normalized to empty before any exclusion clauses
				// are appended.
				if (string.IsNullOrWhiteSpace(sSearchExpression)) {
					sSearchExpression="";
				}

				// Each unselected kind appends an exclusion on FlagSubject: 1 for users, 2 for
				// groups, 3 for roles. After a full reset, only the clause for 3 is added.
				if (SelectUser==false) {
					sSearchExpression=NorvovanUtility.AppendSearchExpression(sSearchExpression,"[FlagSubject]<>1");
				}

				if (SelectGroup==false) {
					sSearchExpression=NorvovanUtility.AppendSearchExpression(sSearchExpression,"[FlagSubject]<>2");
				}

				if (SelectRole==false) {
					sSearchExpression=NorvovanUtility.AppendSearchExpression(sSearchExpression,"[FlagSubject]<>3");
				}

				norvovanRequest.SetParameter("SearchExpression",sSearchExpression);
				norvovanRequest.SetParameter("PageExpr",PageExpression);
				norvovanRequest.SetParameter("PageSize",PageSize);
				// The argument is sent here, not the field, which was zeroed above and is read
				// back from the response.
				norvovanRequest.SetParameter("PageNumber",pageNumber);

				// The default sort is written back to OrderBy, so it stays in effect for later
				// calls.
				if (string.IsNullOrWhiteSpace(OrderBy)) {
					OrderBy="[Subject] ASC";
				}

				norvovanRequest.SetParameter("OrderBy",OrderBy);

				NorvovanResponse norvovanResponse;
				string sRequestUrl=NorvovanBaseUrl+"/norvovan/system/webservices/"+"Subjects_Items.asp";
				// The client's result replaces the local one. If it has errors, the method returns
				// with the list still empty.
				result=norvovanClient.ParseResponse(sRequestUrl,ref norvovanRequest,out norvovanResponse);

				if (result.HasErrors) {
					return result;
				}


				queryIdSubject=norvovanClient.GetCurrentIdSubject();

				XmlNodeList rowList=norvovanResponse.XmlDoc.SelectNodes("//Data/row");
				// A missing count element or non-numeric text throws before any row is read. The
				// catch below turns this into an internal-exception result.
				this.pageNumber=int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageNumber").InnerText);
				recordCount=int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//RecordCount").InnerText);
				pageCount=int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageCount").InnerText);

				XmlNode rowNode;
				NorvovanSubject subject;
				string sAttribName;
				string sAttribValue;

				for (int i=0;i<rowList.Count;i++) {
					rowNode=rowList[i];
					subject=new NorvovanSubject(norvovanContext,norvovanClient);

					for (int p=0;p<rowNode.Attributes.Count;p++) {
						sAttribName=rowNode.Attributes[p].Name;
						sAttribValue=rowNode.Attributes[p].Value;

						// Attribute names are matched case-insensitively and unknown ones are
						// ignored. A bad number throws partway through, so rows added before the
						// failing one stay in ItemList.
						switch (sAttribName.ToLowerInvariant()) {
							case "idsubject":
								subject.idSubject=int.Parse(sAttribValue);
							break;
							case "flagsystem":
								subject.flagSystem=int.Parse(sAttribValue);
							break;
							case "flagsubject":
								subject.flagSubject=int.Parse(sAttribValue);
							break;
							case "subject":
								subject.subject=sAttribValue;
							break;
							case "fullname":
								subject.fullName=sAttribValue;
							break;
							case "email":
								subject.email=sAttribValue;
							break;
							case "domainuser":
								subject.domainUser=sAttribValue;
							break;
							case "description":
								subject.description=sAttribValue;
							break;
						}
					}

					ItemList.Add(subject);
				}

			} catch (Exception ex) {
				// Exceptions are reported in the result and never passed on to the caller.
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException,XmlMethod);
				result.AddException(ex);
			}

			return result;
		}

		//--------------------------------------------------------------------------------
		public override INorvovanResult GetAdoRecordset(out Recordset adoRecordset,INorvovanDataFormat dataFormat=null) {
			const string XmlMethod="BririTec.NorvovanSubjectSelector.GetAdoRecordset()";
			NorvovanResult result=new NorvovanResult();
			adoRecordset=null;

			try {

				// Fields are defined before Open, and the text columns are capped at 256
				// characters.
				adoRecordset=new Recordset();
				adoRecordset.Fields.Append("IdSubject",DataTypeEnum.adInteger);
				adoRecordset.Fields.Append("FlagSubject",DataTypeEnum.adInteger);
				adoRecordset.Fields.Append("FlagSystem",DataTypeEnum.adInteger);
				adoRecordset.Fields.Append("Subject",DataTypeEnum.adVarWChar,256);
				adoRecordset.Fields.Append("FullName",DataTypeEnum.adVarWChar,256);
				adoRecordset.Fields.Append("Email",DataTypeEnum.adVarWChar,256);
				adoRecordset.Fields.Append("DomainUser",DataTypeEnum.adVarWChar,256);
				adoRecordset.Fields.Append("Description",DataTypeEnum.adVarWChar,256);
				adoRecordset.Open();

				for (int i=0;i<ItemCount;i++) {

					// Each item becomes one record through AddNew, the field assignments and
					// Update.
					adoRecordset.AddNew();

					INorvovanSubject subject=GetItem(i); 

					adoRecordset.Fields["IdSubject"].Value=subject.IdSubject;
					adoRecordset.Fields["FlagSubject"].Value=subject.FlagSubject;
					adoRecordset.Fields["FlagSystem"].Value=subject.FlagSystem;
					adoRecordset.Fields["Subject"].Value=subject.Subject;
					adoRecordset.Fields["FullName"].Value=subject.FullName;
					adoRecordset.Fields["Email"].Value=subject.Email;
					adoRecordset.Fields["DomainUser"].Value=subject.DomainUser;
					adoRecordset.Fields["Description"].Value=subject.Description;

					adoRecordset.Update();
				}

				// MoveFirst is skipped when there are no items, because ADO raises an error when
				// it moves on an empty recordset.
				if (ItemCount>0) {
					adoRecordset.MoveFirst();
				}

			} catch (Exception ex) {
				// On failure, adoRecordset keeps whatever was built so far, together with the
				// error result.
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException,XmlMethod);
				result.AddException(ex);
			}

			return result;
		}

	}
	//================================================================================
}

//--------------------------------------------------------------------------------
