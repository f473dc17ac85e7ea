/*
 * Holds the fields of one subject, which may be a user, group or role, and calls the server to
 * look it up, create, update or delete it, change membership links and set passwords. The
 * properties are filled by the COM caller or loaded by GetSubject through a subject selector, and
 * CreateSubject and UpdateSubject send them as request parameters. Every server call goes through
 * the client's ParseResponse against a page under NorvovanBaseUrl, and any exception is folded
 * into the returned result as Error_InternalException. Lookups that other methods need run on a
 * fresh instance, so this instance's fields stay untouched.
 */
using System;
using BririTec.Core;

#pragma warning disable 1591
namespace BririTec.NET
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("8205B7A0-ED72-4700-80D5-361991AAE6D7")]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanSubjectMaker))]
	public class NorvovanSubjectMaker : NorvovanBase, COM.INorvovanSubjectMaker
	{
		/// <summary>
		/// Starting from Reset leaves the text properties as empty strings and IdSubject at 0 until
		/// a load succeeds. The lookup helpers below rely on this when they read a fresh instance's
		/// IdSubject.
		/// </summary>
		internal NorvovanSubjectMaker(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
		{
			this.Reset();
		}

		#region "public Properties and Methods"

		public int IdSubject { get; set; }
		public COM.EnumNorvovanFlagSubject FlagSubject { get; set; }
		public COM.EnumNorvovanFlagSystem FlagSystem { get; set; }
		public string Subject { get; set; }
		public string FullName { get; set; }
		public string Description { get; set; }
		public string Email { get; set; }
		public string DomainUser { get; set; }

		/// <summary>
		/// The defaults describe a normal user with no id, and LoadSubject calls this first so
		/// nothing from an earlier subject survives a load.
		/// </summary>
		public void Reset()
		{
			IdSubject = 0;
			FlagSubject = COM.EnumNorvovanFlagSubject.User;
			FlagSystem = COM.EnumNorvovanFlagSystem.Normal;
			Subject = "";
			FullName = "";
			Description = "";
			Email = "";
			DomainUser = "";
		}

		/// <summary>
		/// The flag values are converted by casting, so their numeric values carry over unchanged.
		/// </summary>
		public void LoadSubject(COM.INorvovanSubject subject)
		{
			this.Reset();

			IdSubject = subject.IdSubject;
			FlagSubject = (COM.EnumNorvovanFlagSubject)subject.FlagSubject;
			FlagSystem = (COM.EnumNorvovanFlagSystem)subject.FlagSystem;
			Subject = subject.Subject;
			FullName = subject.FullName;
			Description = subject.Description;
			Email = subject.Email;
			DomainUser = subject.DomainUser;
		}

		/// <summary>
		/// At least one of a positive id or a non-blank name is required; otherwise
		/// Error_RequiredParameter is returned for idSubject. When both are given they are joined
		/// with AND, so both must match one subject. If nothing matches, GetPage's result is
		/// returned and the properties keep their previous values, which on a fresh instance means
		/// IdSubject 0.
		/// </summary>
		public COM.INorvovanResult GetSubject(int idSubject = 0, string subject = "")
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.GetSubject()";
			COM.INorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				if (idSubject <= 0 && string.IsNullOrWhiteSpace(subject))
				{
					norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_RequiredParameter, SOURCE, "idSubject");
					return norvovanResult;
				}
				COM.INorvovanSubjectSelector subjSelector = norvovanClient.CreateNorvovanSubjectSelector();

				// search condition
				subjSelector.SelectUser = true;
				// Users, groups and roles are all searched, so one lookup can find any kind of
				// subject.
				subjSelector.SelectGroup = true;
				subjSelector.SelectRole = true;
				string searchExpression = "";
				if (idSubject > 0)
				{
					// For id 42 this gives IdSubject=42. A name is appended through
					// SqlHelper.SqlNVarchar, not as raw text.
					searchExpression = "IdSubject=" + idSubject;
				}
				if (!string.IsNullOrWhiteSpace(subject))
				{
					if (searchExpression != "") searchExpression += " AND ";
					searchExpression += ("Subject =" + Helpers.SqlHelper.SqlNVarchar(subject));
				}
				subjSelector.SearchExpression = searchExpression;

				// get subject
				subjSelector.PageSize = 1;
				// Only one item on the first page is fetched, so with several matches only the
				// first is loaded. The selector's result replaces the one created above.
				norvovanResult = subjSelector.GetPage(1);
				if (subjSelector.ItemCount > 0)
				{
					LoadSubject(subjSelector.GetItem(0));
				}
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}
			return norvovanResult;
		}

		/// <summary>
		/// A non-blank name is resolved to an id through a fresh instance, and a passed id must
		/// then match too; without a name, idSubject is used as is. If no positive id results, the
		/// method returns without sending a request and without adding an error code.
		/// </summary>
		public COM.INorvovanResult DeleteSubject(int idSubject = 0, string subject = "")
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.DeleteSubject()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// get idSubject if not specified
				int n = idSubject;
				if (!string.IsNullOrWhiteSpace(subject))
				{
					NorvovanSubjectMaker subjMaker = new NorvovanSubjectMaker(norvovanContext, norvovanClient);
					norvovanResult = (NorvovanResult)subjMaker.GetSubject(idSubject, subject);
					if (norvovanResult.HasErrors) return norvovanResult;
					n = subjMaker.IdSubject;
				}
				if (n <= 0) return norvovanResult;

				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				// The server takes a list of ids; for id 42 the value is
				// <Vs><V><![CDATA[42]]></V></Vs>.
				norvovanRequest.SetEnumParameter("SubjectsEnum", "<Vs><V><![CDATA[" + n.ToString() + "]]></V></Vs>");
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Subjects_Delete.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		/// <summary>
		/// Sends the current fields to create a subject, without IdSubject or FlagSystem. On
		/// success, the new id is read from the first IdSubject element of the response XML and
		/// stored in IdSubject.
		/// </summary>
		public COM.INorvovanResult CreateSubject()
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.CreateSubject()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				norvovanRequest.SetParameter("Subject", Subject);
				norvovanRequest.SetParameter("FlagSubject", (int)FlagSubject);
				norvovanRequest.SetParameter("FullName", FullName);
				norvovanRequest.SetParameter("Description", Description);
				norvovanRequest.SetParameter("EMail", Email);
				norvovanRequest.SetParameter("DomainUser", DomainUser);
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Subjects_Add.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
				IdSubject = Int32.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//IdSubject").InnerText);
			}
			catch (Exception Ex)
			{
				// A missing IdSubject element or non-numeric text throws and ends up here, so
				// after any failure inside the try, IdSubject is 0 rather than an earlier value.
				IdSubject = 0;
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		/// <summary>
		/// Sends IdSubject together with the same fields as CreateSubject. IdSubject tells the save
		/// page which subject to store, and the response body is not read.
		/// </summary>
		public COM.INorvovanResult UpdateSubject()
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.UpdateSubject()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				norvovanRequest.SetParameter("IdSubject", IdSubject);
				norvovanRequest.SetParameter("Subject", Subject);
				norvovanRequest.SetParameter("FlagSubject", (int)FlagSubject);
				norvovanRequest.SetParameter("FullName", FullName);
				norvovanRequest.SetParameter("Description", Description);
				norvovanRequest.SetParameter("EMail", Email);
				norvovanRequest.SetParameter("DomainUser", DomainUser);
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Subject_Save.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		/// <summary>
		/// Adds the subject named by the arguments as a member of this subject: the request's
		/// IdSubject is this instance's IdSubject, and MembersEnum holds the other id. A positive
		/// idSubject is used directly. Otherwise the name is looked up, and Error_DataNotFound is
		/// returned when nothing matches, or GetSubject's Error_RequiredParameter when both
		/// arguments are empty.
		/// </summary>
		public COM.INorvovanResult AddMember(int idSubject = 0, string subject = "")
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.AddMember()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// get idSubject if not specified
				int n = idSubject;
				if (n <= 0)
				{
					NorvovanSubjectMaker subjMaker = new NorvovanSubjectMaker(norvovanContext, norvovanClient);
					norvovanResult = (NorvovanResult)subjMaker.GetSubject(idSubject, subject);
					if (norvovanResult.HasErrors) return norvovanResult;
					n = subjMaker.IdSubject;
					if (n <= 0) { norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_DataNotFound, SOURCE); return norvovanResult; }
				}

				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				norvovanRequest.SetParameter("IdSubject", IdSubject.ToString());
				norvovanRequest.SetEnumParameter("MembersEnum", "<Vs><V><![CDATA[" + n + "]]></V></Vs>");
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Members_Add.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		/// <summary>
		/// Uses the same lookup and request shape as AddMember but sends to the delete page,
		/// removing the given subject from this subject's members.
		/// </summary>
		public COM.INorvovanResult RemoveMember(int idSubject = 0, string subject = "")
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.RemoveMember()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// get idSubject if not specified
				int n = idSubject;
				if (n <= 0)
				{
					NorvovanSubjectMaker subjMaker = new NorvovanSubjectMaker(norvovanContext, norvovanClient);
					norvovanResult = (NorvovanResult)subjMaker.GetSubject(idSubject, subject);
					if (norvovanResult.HasErrors) return norvovanResult;
					n = subjMaker.IdSubject;
					if (n <= 0) { norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_DataNotFound, SOURCE); return norvovanResult; }
				}

				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				norvovanRequest.SetParameter("IdSubject", IdSubject.ToString());
				norvovanRequest.SetEnumParameter("MembersEnum", "<Vs><V><![CDATA[" + n + "]]></V></Vs>");
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Members_Delete.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		/// <summary>
		/// The reverse of AddMember: the looked-up subject is the container and this instance is
		/// the member. With this IdSubject at 7, InsertInto(3) sends IdSubject=3 with MembersEnum
		/// holding 7, the same request as AddMember(7) on an instance whose IdSubject is 3.
		/// </summary>
		public COM.INorvovanResult InsertInto(int idSubject = 0 , string subject = "")
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.InsertInto()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// get idSubject if not specified
				int n = idSubject;
				if (n <= 0)
				{
					NorvovanSubjectMaker subjMaker = new NorvovanSubjectMaker(norvovanContext, norvovanClient);
					norvovanResult = (NorvovanResult)subjMaker.GetSubject(idSubject, subject);
					if (norvovanResult.HasErrors) return norvovanResult;
					n = subjMaker.IdSubject;
					if (n <= 0) { norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_DataNotFound, SOURCE); return norvovanResult; }
				}

				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				norvovanRequest.SetParameter("IdSubject", n);
				norvovanRequest.SetEnumParameter("MembersEnum", "<Vs><V><![CDATA[" + IdSubject.ToString() + "]]></V></Vs>");
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Members_Add.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		/// <summary>
		/// The reverse of RemoveMember: it removes this subject from the members of the looked-up
		/// subject through the delete page.
		/// </summary>
		public COM.INorvovanResult RemoveFrom(int idSubject = 0, string subject = "")
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.RemoveFrom()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// get idSubject if not specified
				int n = idSubject;
				if (n <= 0)
				{
					NorvovanSubjectMaker subjMaker = new NorvovanSubjectMaker(this.norvovanContext, this.norvovanClient);
					norvovanResult = (NorvovanResult)subjMaker.GetSubject(idSubject, subject);
					if (norvovanResult.HasErrors) return norvovanResult;
					n = subjMaker.IdSubject;
					if (n <= 0) { norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_DataNotFound, SOURCE); return norvovanResult; }
				}

				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				norvovanRequest.SetParameter("IdSubject", n);
				norvovanRequest.SetEnumParameter("MembersEnum", "<Vs><V><![CDATA[" + IdSubject.ToString() + "]]></V></Vs>");
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Members_Delete.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		/// <summary>
		/// Builds the request from the current session, not from this instance's fields. Both
		/// passwords are trimmed and lower-cased, and the session user name is lower-cased before
		/// hashing, so passwords that differ only in case or surrounding spaces give the same
		/// values. A null password throws and is reported as an internal exception.
		/// </summary>
		public COM.INorvovanResult ChangePassword(string oldPassword, string newPassword)
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.ChangePassword()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				string n, n1, n2, n3, n4, n5, n6, n7, n8, n9, hd;
				string sOldPwd = oldPassword.Trim().ToLower();
				string sNewPwd = newPassword.Trim().ToLower();

				// check current username and password
				int sIdUser;
				string sSubject;
				int sFlagSubject;
				// CheckCurrentUser supplies the current user name and two session values. n is
				// used only inside hashes; n1 is also sent as Ticket.
				norvovanResult = (NorvovanResult)norvovanClient.CheckCurrentUser(out sIdUser, out sSubject, out n, out n1, out sFlagSubject);
				if (norvovanResult.HasErrors) return norvovanResult;
				string sOldSubj = sSubject.ToLower();

				// prepare for crypted password
				norvovanRequest.SetParameter("Ticket", n1);
				// The old credential hash n2, from name plus old password, is cut into two
				// 16-character key parts starting at positions 8 and 24. A hash of n + n1 + n2
				// gives two more parts the same way. Substring(24, 16) needs each hash string to
				// be at least 40 characters long.
				n2 = (sOldSubj + sOldPwd);
				n2 = NorvovanUtility.HashingSha1(n2);
				n5 = n2.Substring(8, 16);
				n6 = n2.Substring(24, 16);
				n9 = (n + n1 + n2);
				hd = NorvovanUtility.HashingSha1(n9);
				n7 = hd.Substring(8, 16);
				n8 = hd.Substring(24, 16);
				// The hash of name plus new password is prefixed with n1 and encrypted with the
				// key parts in the order n5, n6, n7, n8, and the output is sent as CryptedPswd.
				n3 = (sOldSubj + sNewPwd);
				n3 = NorvovanUtility.HashingSha1(n3);
				n9 = (n1 + n3);
				n4 = NorvovanUtility.TripleDESCBCCryptEsaString(n9, n5, n6, n7, n8);

				// setup request
				norvovanRequest.SetParameter("CryptedPswd", n4);
				// The digest hashes n, n2, the ciphertext and n1 in that order. Changing this
				// order, or any substring range above, changes every value sent.
				n9 = (n + n2 + n4 + n1);
				hd = NorvovanUtility.HashingSha1(n9);
				norvovanRequest.SetParameter("Digest", hd);
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Subject_ChangePswd.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		/// <summary>
		/// Sets another subject's password, with the key parts and digest derived from the current
		/// user's name and adminPassword. The target is found by id or name through a fresh
		/// instance, with Error_DataNotFound when it is absent, and its lower-cased name is hashed
		/// with the new password. The request goes to the same page as ChangePassword, with the
		/// target's IdSubject added.
		/// </summary>
		public COM.INorvovanResult ResetPassword(string adminPassword, int idSubject, string subject, string newPassword)
		{
			string SOURCE = "BririTec.NorvovanSubjectMaker.ResetPassword()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// setup request
				NorvovanRequest norvovanRequest = new NorvovanRequest(this);
				string n, n1, n2, n3, n4, n5, n6, n7, n8, n9, hd;
				string sAdminPwd = adminPassword.Trim().ToLower();
				string sNewPwd = newPassword.Trim().ToLower();


				// get sSubject <-- idSubject
				NorvovanSubjectMaker subjMaker = new NorvovanSubjectMaker(this.norvovanContext, this.norvovanClient);
				norvovanResult = (NorvovanResult)subjMaker.GetSubject(idSubject, subject);
				if (norvovanResult.HasErrors) return norvovanResult;
				// idSubject is replaced by the id that was found, so a call by name only still
				// sends a positive IdSubject.
				idSubject = subjMaker.IdSubject;
				if (idSubject <= 0) { norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_DataNotFound, SOURCE); return norvovanResult; }
				string sSubject = subjMaker.Subject.ToLower();

				// setup request
				norvovanRequest.SetParameter("IdSubject", idSubject);

				// check current username and password
				int sIdUser;
				string sSubjectCurrentUser;
				int sFlagSubject;
				norvovanResult = (NorvovanResult)norvovanClient.CheckCurrentUser(out sIdUser, out sSubjectCurrentUser, out n, out n1, out sFlagSubject);
				if (norvovanResult.HasErrors) return norvovanResult;

				// prepare for crypted password
				norvovanRequest.SetParameter("Ticket", n1);
				n2 = (sSubjectCurrentUser.ToLower() + sAdminPwd);
				n2 = NorvovanUtility.HashingSha1(n2);
				n5 = n2.Substring(8, 16);
				n6 = n2.Substring(24, 16);
				n9 = (n + n1 + n2);
				hd = NorvovanUtility.HashingSha1(n9);
				n7 = hd.Substring(8, 16);
				n8 = hd.Substring(24, 16);
				n3 = (sSubject + sNewPwd);
				n3 = NorvovanUtility.HashingSha1(n3);
				n9 = (n1 + n3);
				n4 = NorvovanUtility.TripleDESCBCCryptEsaString(n9, n5, n6, n7, n8);

				// setup request
				norvovanRequest.SetParameter("CryptedPswd", n4);
				n9 = (n + n2 + n4 + n1);
				hd = NorvovanUtility.HashingSha1(n9);
				norvovanRequest.SetParameter("Digest", hd);
				NorvovanResponse norvovanResponse;

				// get responce
				string servletUrl = (NorvovanBaseUrl + "/norvovan/system/webservices/Subject_ChangePswd.asp");
				norvovanResult = norvovanClient.ParseResponse(servletUrl, ref norvovanRequest, out norvovanResponse);
				if (norvovanResult.HasErrors) return norvovanResult;
			}
			catch (Exception Ex)
			{
				norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, SOURCE);
				norvovanResult.AddException(Ex);
			}

			return norvovanResult;
		}

		#endregion
	}
}
