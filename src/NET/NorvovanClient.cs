/*
 * Exposes a COM-visible client for one server base URL. It logs users in through several flows,
 * keeps the resulting session and license ticket in cookies held by the shared context, and sends
 * later requests through one XML-over-HTTP path. The login entry points first run the module
 * license check and ask the server for the current session, then post a digest or single-sign-on
 * proof and store the reply through SetSessionCookiesAndRemoteData. ParseResponse builds each
 * request with BuildHttpWebRequest and confirms the session first for ordinary pages, while
 * UploadFile and Download stream files with the same cookies and proxy. The remaining members
 * create helper objects bound to this client and map column names to ADODB field types.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using ADODB;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml;

using System.Net.Http;
using BririTec.Core;
using System.Collections.Specialized;
using Norvovan.Windows.Controls;
using System.Globalization;
using System.Web;
using Helpers;
using System.Security.Cryptography;

namespace BririTec.NET
{
	/// <summary>
	/// COM callers see this class only through COM.INorvovanClient: the fixed Guid attribute gives
	/// it a stable class id, and ClassInterfaceType.None stops an automatic class interface from
	/// being generated.
	/// </summary>
	[ComVisible(true)]
	[Guid("4383BEB3-CD6F-4E18-B1F9-5DE8D290C92A")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(COM.INorvovanClient))]
	public class NorvovanClient : COM.INorvovanClient
	{
		//
		//	Public Members
		//

		#region Other classes
		public delegate void UploadFileProgressHandler(int progressPercentage, int byteUploaded, ref bool bAbort);
		#endregion Other classes

		#region Constructors, context and norvovanBaseUrl
		/// <summary>
		/// Only code in the same assembly can construct a client. The Uri and the URL string are
		/// stored as given, so callers must pass a matching pair: cookie names use the Uri's port,
		/// while request URLs are built from the string. The defaults are no upload size cap, 10
		/// progress reports per second, a 60-second request timeout and reuse of an existing
		/// session on login.
		/// </summary>
		internal NorvovanClient(
			NorvovanContext norvovanContext,
			Uri norvovanBaseUri,
			string norvovanBaseUrl)
		{
			this.norvovanContext = norvovanContext;
			this.norvovanBaseUri = norvovanBaseUri;
			this.norvovanBaseUrl = norvovanBaseUrl;

			// Zero means no cap, because UploadFile checks the size only when the limit is above
			// zero. The next line writes the frequency field directly and bypasses the 1..100
			// clamp of the property, though 10 is inside that range.
			Limit_Upload_MaxFileSize_Bytes = 0;
			limit_Upload_ProgressFrequency_Hertz = 10;
			Limit_HttpRequest_Timeout_Millisecs = 60000;
			AvoidLoginForAlreadyLoggedUser = true;
		}

		public COM.INorvovanContext NorvovanContext
		{
			get { return norvovanContext; }
		}

		public Uri NorvovanBaseUri
		{
			get { return norvovanBaseUri; }
		}

		public string NorvovanBaseUrl
		{
			get { return norvovanBaseUrl; }
		}

		/// <summary>
		/// A null or blank token comes back as "", so COM callers never receive null here.
		/// </summary>
		public string RemoteSecurityToken
		{
			get
			{
				if (string.IsNullOrWhiteSpace(remoteSecurityToken)) return "";
				else return remoteSecurityToken;
			}
		}

		public string RemoteClientInfo
		{
			get { return remoteClientInfo; }
		}

		public string RemoteIpAddress
		{
			get { return remoteIpAddress; }
		}

		/// <summary>
		/// GetBaseUrl reduces the given URL to its base. A parse error yields false; otherwise the
		/// base is compared with NorvovanBaseUrl, ignoring case.
		/// </summary>
		public bool NorvovanBaseUrlMatch(string url)
		{
			string urlBase;
			if (NorvovanUtility.GetBaseUrl(url, out urlBase).HasErrors)
			{
				return false;
			}
			else
			{
				return (string.Compare(NorvovanBaseUrl, urlBase, true) == 0);
			}
		}
		#endregion Constructors, context and norvovanBaseUrl

		#region Login, Logout and current user status

		/// <summary>
		/// When true, LoginEx1 and LoginWithAdministratorCredentialEx1 skip the server login if the
		/// current session already belongs to the requested account, and return
		/// Warning_UserAlreadyConnected instead. A non-blank xmlRemoteClientInfo always forces a
		/// fresh login.
		/// </summary>
		public bool AvoidLoginForAlreadyLoggedUser { get; set; }

		public COM.INorvovanResult Login(string userName, string password, out int idSubject)
		{
			return LoginEx1(userName, password, out idSubject, "");
		}

		/// <summary>
		/// Order matters here. The license check comes first. CheckCurrentUser then supplies the
		/// login ticket and IP address that the password digest in the protected Login needs, and
		/// reports whether team-system sign-on is available. A null password becomes "" so the
		/// later Trim has a string to work on.
		/// </summary>
		public COM.INorvovanResult LoginEx1(
			string userName,
			string password,
			out int idSubject,
			string xmlRemoteClientInfo = "")
		{
			string funcSignature = "BririTec.NorvovanClient.Login()";
			var result = new NorvovanResult();
			idSubject = 0;

			try
			{
				if (string.IsNullOrEmpty(userName))
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_RequiredParameter, funcSignature, new object[] { "userName" });
					return result;
				}
				if (string.IsNullOrEmpty(password))
					password = "";

				result = ModuleLicenseCheck(COM.EnumNorvovanExtraModule.BririTec);
				if (result.HasErrors)
					return result;

				string loginIpAddress, loginTicket, loginUserName;
				int flagTeamSystemID;
				result = CheckCurrentUser(out idSubject, out loginUserName, out loginIpAddress, out loginTicket, out flagTeamSystemID);
				// The already-connected shortcut compares user names case-insensitively and clears
				// any remote data, so the reused session acts for the local caller. The returned
				// result is the successful CheckCurrentUser result with a warning added.
				if (result.NoErrors && AvoidLoginForAlreadyLoggedUser && string.IsNullOrWhiteSpace(xmlRemoteClientInfo) &&
					loginUserName.ToLower() == userName.ToLower())
				{
					ResetRemoteData();
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Warning_UserAlreadyConnected, funcSignature, new object[] { userName });
					return result;
				}

				// A name containing "@" is tried as a team-system identifier only when the server
				// reported flagTeamSystemID above zero. On success the method falls through to the
				// final return with that result.
				if (userName.Contains("@") && flagTeamSystemID > 0)
				{
					result = (NorvovanResult)LoginWithTeamSystemID(userName, password, out idSubject, xmlRemoteClientInfo, loginTicket);
					if (result.HasErrors)
						//	Handling the special case when the customer uses teamsystem domain AND norvovan account with the same login info, 
						//	in which case it would be problematic to let all login to use teamsystem accounts, 
						//	so we first attempt login with a teamsystem account, if it fail, then we try login with a local Norvovan account...
						return Login(userName, password, loginIpAddress, loginTicket, out idSubject, xmlRemoteClientInfo);
				}
				else
				{
					return Login(userName, password, loginIpAddress, loginTicket, out idSubject, xmlRemoteClientInfo);
				}
			}
			catch (Exception e)
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
				result.AddException(e);
			}

			return result;
		}

		/// <summary>
		/// Works in three steps: obtain a filter ticket unless the caller passed one, authenticate
		/// the identifier and password against the SSO endpoint, then prove that authentication to
		/// Security_LoginEx.asp. The subject id is set only when the server's reply carries an
		/// IdSubject above zero. A non-error reply without one leaves idSubject at 0 and returns
		/// the plain result.
		/// </summary>
		public COM.INorvovanResult LoginWithTeamSystemID(
			string teamSystemID,
			string password,
			out int idSubject,
			string xmlRemoteClientInfo = "",
			string ticket = "")
		{
			string funcSignature = "BririTec.NorvovanClient.LoginWithTeamSystemID()";
			var result = new NorvovanResult();
			idSubject = 0;

			try
			{
				NorvovanResponse response;
				var request = new NorvovanRequest(norvovanContext, this);

				if (string.IsNullOrWhiteSpace(ticket))
				{
					//	For authentication with TeamSystemSSO, we need a filter ticket, so we request one just before...
					result = ParseResponse(NorvovanBaseUrl + "/ICFilter/Ticket", ref request, out response);
					if (result.HasErrors)
						return result;
					ticket = response.IcFilterValue;
				}

				//	Now request a temporary authentication to TeamSystemSSO...
				var resp = TeamSystemSSO.Login(NorvovanBaseUrl + "/norvovan/extra/sso/sso.aspx/LoginApi", teamSystemID, password);

				// Any of these counts as a failed sign-on: no reply, a status other than "0", not
				// authenticated, or no positive subject id.
				if (resp == null || resp.StatusCode != "0" || !resp.IsAuthenticated || resp.IdSubject <= 0)
				{
					//	Authentication failure
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_UserNotAuthenticated, funcSignature, new object[] { "norvovanBaseUrl" });
					return result;
				}

				//	Now we request authentication to Norvovan using TeamSystemSSO...
				string xhash = NorvovanUtility.HashingSha1(ticket + resp.Key);

				// Only the SHA-1 of the ticket plus the SSO key is sent, under TS_SSO_Key,
				// together with the ticket and the SSO IpCode, on a new request object.
				request = new NorvovanRequest(norvovanContext, this);
				request.SetParameter("Ticket", ticket);
				request.SetParameter("TS_SSO_IpCode", resp.IpCode);
				request.SetParameter("TS_SSO_Key", xhash);
				result = ParseResponse(NorvovanBaseUrl + "/Norvovan/System/Security_LoginEx.asp?",
					ref request, out response);

				if (result.NoErrors)
				{
					int flagLoginNorvovanIdSubject = 0;
					response.GetSoapItem("IdSubject", out flagLoginNorvovanIdSubject, 0);

					if (flagLoginNorvovanIdSubject > 0)
					{
						string filterVersion, securityToken, licenseTicket;
						response.GetSoapItem("SecurityToken", out securityToken, "");
						// When the reply carries no FilterVersion, the non-empty default makes
						// SetSessionCookiesAndRemoteData store the session in the "X" cookie
						// layout.
						response.GetSoapItem("FilterVersion", out filterVersion, "8.4.0");
						response.GetSoapItem("LicenseTicket", out licenseTicket, "");

						// The current remoteSecurityToken and remoteIpAddress are passed by value
						// before SetSessionCookiesAndRemoteData clears the fields. Remote data
						// from an earlier login therefore survives only if both values were
						// non-blank, and xmlRemoteClientInfo replaces the stored client info.
						result = SetSessionCookiesAndRemoteData(NorvovanBaseUri, filterVersion, securityToken, licenseTicket,
							remoteSecurityToken, remoteIpAddress, xmlRemoteClientInfo);

						//	go through...
						idSubject = flagLoginNorvovanIdSubject;
					}
				}
				else
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_UserNotAuthenticated, funcSignature, new object[] { "norvovanBaseUrl" });
				}
			}
			catch (Exception e)
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
				result.AddException(e);
			}
			return result;
		}

		public COM.INorvovanResult LoginWithIntegratedAuthentication(out int idSubject, out string userName)
		{
			return LoginWithIntegratedAuthenticationEx1(out idSubject, out userName, "");
		}

		/// <summary>
		/// No credentials are passed in. ParseResponse always sets UseDefaultCredentials, so the
		/// server sees the current process identity. The validation page carries
		/// ICFilterRedirect=1, so ParseResponse treats it as a filter request and parses the filter
		/// reply.
		/// </summary>
		public COM.INorvovanResult LoginWithIntegratedAuthenticationEx1(
			out int idSubject,
			out string userName,
			string xmlRemoteClientInfo = "")
		{
			const string ICFILTER_AUTH_SUCCESS = "0";

			string funcSignature = "BririTec.NorvovanClient.LoginWithIntegratedAuthentication()";
			var result = new NorvovanResult();
			idSubject = 0;
			userName = "";

			try
			{
				if (string.IsNullOrEmpty(norvovanBaseUrl))
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_RequiredParameter, funcSignature, new object[] { "norvovanBaseUrl" });
					return result;
				}

				Uri baseUri;
				string baseUrl;
				result = NorvovanUtility.GetBaseUrl(norvovanBaseUrl, out baseUrl, out baseUri);
				if (result.HasErrors)
					return result;

				result = ModuleLicenseCheck(COM.EnumNorvovanExtraModule.BririTec);
				if (result.HasErrors)
					return result;

				var request = new NorvovanRequest(norvovanContext, this);
				NorvovanResponse response;
				string clientIp = null;
				if (!string.IsNullOrWhiteSpace(xmlRemoteClientInfo))
				{
					// With XmlResolver set to null, the parser does not fetch external DTDs or
					// entities. LoadXml sits outside the inner try, so malformed XML reaches the
					// outer catch as an internal exception. A document without a ClientIpAddress
					// node makes InnerText throw on null and becomes Error_InvalidParameter.
					var doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(xmlRemoteClientInfo);
					try
					{
						clientIp = doc.SelectSingleNode("//ClientIpAddress").InnerText;
					}
					catch
					{
						result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidParameter, funcSignature, new object[] { "xmlRemoteClientInfo" });
						return result;
					}
				}

				string reqUrl = baseUrl + "/norvovan/system/ValidateDomainUser.asp?ICFilterRedirect=1" +
					"&LicenseTicket=" + LicenseTicketCookieValue;

				if (!string.IsNullOrWhiteSpace(clientIp))
					reqUrl += "&RemoteIpAddr=(" + Uri.EscapeUriString(clientIp) + ")";

				result = ParseResponse(reqUrl, ref request, out response);

				if (result.HasErrors)
					return result;

				// Reply layout: a first character of "0" means success, characters 1..8 hold the
				// subject id in hex, and everything after the first character is the session key.
				// For "00000002Aabc", the id is 0x2A = 42 and the key is "0000002Aabc";
				// GetCurrentIdSubject later reads the first 8 characters of that key back from the
				// cookie. An empty value throws at index 0 and ends in the outer catch.
				if (response.IcFilterValue[0] == ICFILTER_AUTH_SUCCESS[0])
				{
					int flagLoginIdSubject;
					string loginFilterSessionKey;
					string loginTicket;
					string loginUser;
					string loginSlot;
					string loginVersion;
					string loginRemoteSecurityToken;

					// Any parse failure of the reply, such as a value shorter than nine characters
					// or non-hex digits, is reported as not authenticated rather than as an
					// exception.
					try
					{
						flagLoginIdSubject = int.Parse(
							response.IcFilterValue.Substring(1, 8), NumberStyles.HexNumber);
						loginFilterSessionKey = response.IcFilterValue.Substring(1, response.IcFilterValue.Length - 1);
						loginTicket = response.GetIcFilterTokenValue("TICKET", "");
						loginUser = response.GetIcFilterTokenValue("USERNAME", "");
						loginSlot = response.GetIcFilterTokenValue("SLOT", "0");
						loginVersion = response.GetIcFilterTokenValue("FILTER_VERSION", "");
						loginRemoteSecurityToken = response.GetIcFilterTokenValue("REMOTE_SECURITY_TOKEN", "");
					}
					catch
					{
						result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_UserNotAuthenticated, funcSignature, new object[] { "norvovanBaseUrl" });
						return result;
					}

					// A SLOT token of "0" means no free user slot, and so does a missing token
					// because "0" is the default. Login then stops before any cookie is written.
					if (loginSlot == "0")
					{
						result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_NoMoreUsersSlotAvailable, funcSignature, new object[] { });
						return result;
					}
					if (flagLoginIdSubject > 0)
					{
						// Unlike the password flows, the remote IP here comes from the parsed
						// client info. The user name comes from the filter's USERNAME token after
						// DecodeUNC.
						result = SetSessionCookiesAndRemoteData(baseUri, loginVersion, loginFilterSessionKey, loginTicket,
							loginRemoteSecurityToken, clientIp, xmlRemoteClientInfo);
						idSubject = flagLoginIdSubject;
						userName = NorvovanUtility.DecodeUNC(response.GetIcFilterTokenValue("USERNAME", ""));
					}
					else
					{
						result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_UserNotAuthenticated, funcSignature, new object[] { "norvovanBaseUrl" });
					}
					return result;
				}
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_UserNotAuthenticated, funcSignature, new object[] { "norvovanBaseUrl" });
			}
			catch (Exception e)
			{
				idSubject = 0;
				userName = "";
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
				result.AddException(e);
			}

			return result;
		}

		public COM.INorvovanResult LoginWithAdministratorCredential(
			string adminUserName,
			string adminPassword,
			ref int idSubject,
			ref string userName)
		{
			return LoginWithAdministratorCredentialEx1(adminUserName, adminPassword, ref idSubject, ref userName, "");
		}

		/// <summary>
		/// idSubject and userName select the target account, and at least one must be given: an id
		/// above zero or a non-blank name. On success both are overwritten with the account the
		/// server logged in; on an exception both are reset.
		/// </summary>
		public COM.INorvovanResult LoginWithAdministratorCredentialEx1(
			string adminUserName,
			string adminPassword,
			ref int idSubject,
			ref string userName,
			string xmlRemoteClientInfo = "")
		{
			string funcSignature = "BririTec.NorvovanClient.LoginWithAdministratorCredential()";
			var result = new NorvovanResult();

			try
			{
				if (string.IsNullOrEmpty(norvovanBaseUrl))
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_RequiredParameter, funcSignature, new object[] { "norvovanBaseUrl" });
					return result;
				}
				if (string.IsNullOrEmpty(adminUserName))
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_RequiredParameter, funcSignature, new object[] { "adminUserName" });
					return result;
				}
				if (string.IsNullOrEmpty(adminPassword))
					adminPassword = "";
				if (string.IsNullOrWhiteSpace(userName))
					userName = "";
				if ((idSubject <= 0) && (userName == ""))
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidParameters, funcSignature, new object[] { "idSubject=" + idSubject + ", userName=" + userName });
					return result;
				}

				result = ModuleLicenseCheck(COM.EnumNorvovanExtraModule.BririTec);
				if (result.HasErrors)
					return result;

				int loginIdSubject;
				string loginIpAddress, loginTicket, loginUserName;
				int flagTeamSystemID;
				result = CheckCurrentUser(out loginIdSubject, out loginUserName, out loginIpAddress, out loginTicket, out flagTeamSystemID);
				// With both an id and a name given, both must match the current session; with only
				// one given, that one must match. Names compare case-insensitively. A match
				// returns the current subject id with Warning_UserAlreadyConnected and no new
				// login.
				if (result.NoErrors && AvoidLoginForAlreadyLoggedUser && string.IsNullOrWhiteSpace(xmlRemoteClientInfo) &&
					loginIdSubject > 0)
				{
					bool bAbort = false;
					if ((idSubject > 0) && (userName != ""))
					{
						if ((idSubject == loginIdSubject) && (loginUserName.ToLower() == userName.ToLower()))
							bAbort = true;
					}
					else if ((idSubject > 0) && (idSubject == loginIdSubject))
					{
						bAbort = true;
					}
					else if ((userName != "") && (loginUserName.ToLower() == userName.ToLower()))
					{
						bAbort = true;
					}

					if (bAbort)
					{
						ResetRemoteData();
						idSubject = loginIdSubject;
						result.AddReturnCode(COM.EnumNorvovanReturnCode.Warning_UserAlreadyConnected, funcSignature, new object[] { userName });
						return result;
					}
				}

				// loginIpAddress and loginTicket come from the CheckCurrentUser call above even
				// when the shortcut did not apply; they feed the digest in the protected
				// administrator Login.
				result = Login(adminUserName, adminPassword, loginIpAddress, loginTicket, ref idSubject, ref userName, xmlRemoteClientInfo);
			}
			catch (Exception e)
			{
				idSubject = 0;
				userName = "";
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
				result.AddException(e);
			}
			return result;
		}

		/// <summary>
		/// Adopts a given session token without contacting the server. The fixed non-empty version
		/// "7.1.0" routes the token into the persistent "X" session cookie, blanks the plain
		/// session cookie and the license ticket, and clears remote data. Whether the token is
		/// accepted shows only on the next request.
		/// </summary>
		public COM.INorvovanResult LoginWithSecurityToken(string stoken)
		{
			return SetSessionCookiesAndRemoteData(norvovanBaseUri,
				"7.1.0",
				stoken,
				"",
				"",
				"",
				"");
		}

		/// <summary>
		/// Asks the filter to end the session, then blanks the local cookies whatever the server
		/// answered. A failed server call adds only a warning, while a session cookie that still
		/// holds a value afterwards is reported as Error_LogoutFailure.
		/// </summary>
		public COM.INorvovanResult Logout()
		{
			string funcSignature = "BririTec.NorvovanClient.Logout()";
			var result = new NorvovanResult();

			try
			{
				if (string.IsNullOrEmpty(norvovanBaseUrl))
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_RequiredParameter, funcSignature, new object[] { "norvovanBaseUrl" });
					return result;
				}

				Uri baseUri;
				string baseUrl;
				result = NorvovanUtility.GetBaseUrl(norvovanBaseUrl, out baseUrl, out baseUri);
				if (result.HasErrors)
					return result;

				var request = new NorvovanRequest(norvovanContext, this);
				request.SetIcFilterParameter("LicenseTicket", LicenseTicketCookieValue);
				NorvovanResponse response;

				NorvovanResult logoutResult = ParseResponse(baseUrl + "/ICFilter/Logout", ref request, out response);

				if (logoutResult.HasWarningsErrors)
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Warning_LogoutFailure, funcSignature, new object[] { });
				}

				//	obtain an updated environment version code from ICFilter...
				string icFilterVersion = response.GetIcFilterTokenValue("FILTER_VERSION", "");
				string icFilterCookieName = IcFilterSessionCookieName;
				string licenseCookieName = LicenseTicketCookieName;

				//	remove cookie regardless of whether ICFILTER succeeded
				SetSessionCookiesAndRemoteData(baseUri,
					icFilterVersion,
					"",   //	Empty: no session
					"",		//Forget license Ticket at logout
					"",
					"",
					"");

				//	Check for cookie clearance
				string cookieSessionValue;
				if (icFilterVersion == "")
				{
					cookieSessionValue = norvovanContext.cookie.GetCookieValue(baseUri, icFilterCookieName, "");
				}
				else
				{
					cookieSessionValue = norvovanContext.cookie.GetCookieValue(baseUri, icFilterCookieName + "X", "");
				}

				if (!string.IsNullOrWhiteSpace(cookieSessionValue))
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_LogoutFailure, funcSignature, new object[] { });
				}
				return result;
			}
			catch (Exception e)
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
				result.AddException(e);
			}
			return result;
		}

		/// <summary>
		/// Two-output form of CheckCurrentUser that discards the login ticket, the IP address and
		/// the team-system flag.
		/// </summary>
		public COM.INorvovanResult CheckCurrentUser(out int idSubject, out string userName)
		{
			string funcSignature = "BririTec.NorvovanClient.CheckCurrentUser()";
			var result = new NorvovanResult();
			idSubject = 0;
			userName = "";

			try
			{
				string loginIpAddress = "";
				string loginTicket = "";
				int flagTeamSystemID;
				result = CheckCurrentUser(out idSubject, out userName, out loginIpAddress, out loginTicket, out flagTeamSystemID);
			}
			catch (Exception e)
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
				result.AddException(e);
			}

			return result;
		}

		/// <summary>
		/// Reads the subject id from the first 8 hex characters of the session cookie value,
		/// preferring the "X" cookie. A value starting "0000002A" gives 42. A missing, short or
		/// non-hex value gives 0.
		/// </summary>
		public int GetCurrentIdSubject()
		{
			try
			{
				return int.Parse(IcFilterSessionCookieValue.Substring(0, 8), System.Globalization.NumberStyles.HexNumber);
			}
			catch
			{
				return 0;
			}
		}

		#endregion Login, Logout and current user status

		#region Properties
		
		/// <summary>
		/// Negative values are stored as 0, and UploadFile skips its size check whenever the stored
		/// value is 0.
		/// </summary>
		public int Limit_Upload_MaxFileSize_Bytes
		{
			get { return limit_Upload_MaxFileSize_Bytes; }
			set
			{
				//	x <= 0 means NO limit.
				if (value < 0)
					limit_Upload_MaxFileSize_Bytes = 0;
				else
					limit_Upload_MaxFileSize_Bytes = value;
			}
		}

		/// <summary>
		/// The clamp to 1..100 keeps the divisions in GetUploadBufferSize and in UploadFile's
		/// progress interval away from zero; at 10 Hz, reports are at least 100 ms apart.
		/// </summary>
		public int Limit_Upload_ProgressFrequency_Hertz
		{
			get { return limit_Upload_ProgressFrequency_Hertz; }
			set
			{
				//	x < 1..100
				if (value < 1)
					limit_Upload_ProgressFrequency_Hertz = 1;
				else if (value > 100)
					limit_Upload_ProgressFrequency_Hertz = 100;
				else
					limit_Upload_ProgressFrequency_Hertz = value;
			}
		}

		/// <summary>
		/// A negative value becomes Timeout.Infinite (-1), which HttpWebRequest accepts as no
		/// timeout; zero is kept as given. ParseResponse applies this to every XML request, while
		/// UploadFile computes its own timeout.
		/// </summary>
		public int Limit_HttpRequest_Timeout_Millisecs
		{
			get { return limit_HttpRequest_Timeout_Millisecs; }
			set
			{
				//	x < 0 means NO timeout limit.
				if (value < 0)
					limit_HttpRequest_Timeout_Millisecs = System.Threading.Timeout.Infinite;
				else
					limit_HttpRequest_Timeout_Millisecs = value;
			}
		}

		/// <summary>
		/// Read-only; the backing field defaults to 200 and sets the ADODB size of short text
		/// columns.
		/// </summary>
		public int Limit_ShortTextType_MaximumLength_UnicodeChars
		{
			get { return limit_ShortTextType_MaximumLength_UnicodeChars; }
		}

		public bool Option_ShortTextType_Overflow_ReturnedAsError
		{
			get { return option_ShortTextType_Overflow_ReturnedAsError; }
			set { option_ShortTextType_Overflow_ReturnedAsError = value; }
		}

		public DateTime Empty_DateTime
		{
			get { return empty_DateTime; }
		}

		/// <summary>
		/// Uses zero-padded numeric fields in 24-hour form, so the output does not depend on the
		/// current culture's date patterns. Fractions of a second are dropped.
		/// </summary>
		public string DateTimeToString(DateTime dateTime)
		{
			return
				string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}",
				dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
		}

		public string DateToString(DateTime dateTime)
		{
			return
				string.Format("{0:0000}-{1:00}-{2:00}",
				dateTime.Year, dateTime.Month, dateTime.Day);
		}

		public string TimeToString(DateTime dateTime)
		{
			return
				string.Format("{0:00}:{1:00}:{2:00}",
				dateTime.Hour, dateTime.Minute, dateTime.Second);
		}

		/// <summary>
		/// Values of zero or below are stored as 0.
		/// </summary>
		public int Default_NorvovanObjectSelector_PageSize
		{
			get { return default_NorvovanObjectSelector_PageSize; }
			set
			{
				if (value <= 0)
					default_NorvovanObjectSelector_PageSize = 0;
				else
					default_NorvovanObjectSelector_PageSize = value;
			}
		}

		/// <summary>
		/// Built on first read from the library-wide default through Clone, then cached for this
		/// client, so later reads return the same instance.
		/// </summary>
		public COM.INorvovanDataFormat Default_NorvovanDataFormat
		{
			get
			{
				if (default_NorvovanDataFormat == null)
				{
					default_NorvovanDataFormat = (NorvovanDataFormat)Library.Instance.defaultNorvovanDataFormat.Clone();
				}
				return default_NorvovanDataFormat;
			}
		}
		#endregion Properties

		#region Factory
		/// <summary>
		/// Each factory method passes the shared context and this client, so the new object uses
		/// this client's cookies, base URL and limits. Only the multivalue editor is created
		/// without them.
		/// </summary>
		public COM.INorvovanActionSelector CreateNorvovanActionSelector()
		{
			return new NorvovanActionSelector(norvovanContext, this);
		}

		public COM.INorvovanAttributeSelector CreateNorvovanAttributeSelector()
		{
			return new NorvovanAttributeSelector(norvovanContext, this);
		}

		public COM.INorvovanClassSelector CreateNorvovanClassSelector()
		{
			return new NorvovanClassSelector(norvovanContext, this);
		}

		public COM.INorvovanObjectSelector CreateNorvovanObjectSelector()
		{
			return new NorvovanObjectSelector(norvovanContext, this);
		}

		public COM.INorvovanStatusSelector CreateNorvovanStatusSelector()
		{
			return new NorvovanStatusSelector(norvovanContext, this);
		}

		public COM.INorvovanSubjectSelector CreateNorvovanSubjectSelector()
		{
			return new NorvovanSubjectSelector(norvovanContext, this);
		}

		public COM.INorvovanEnumSelector CreateNorvovanEnumSelector()
		{
			return new NorvovanEnumSelector(norvovanContext, this);
		}

		public COM.INorvovanMultivalueEditor CreateNorvovanMultivalueEditor()
		{
			return new NorvovanMultivalueEditor();
		}

		public COM.INorvovanWorkflowSelector CreateNorvovanWorkflowSelector()
		{
			return new NorvovanWorkflowSelector(norvovanContext, this);
		}

		public COM.INorvovanObjectMaker CreateNorvovanObjectMaker()
		{
			return new NorvovanObjectMaker(norvovanContext, this);
		}

		public COM.INorvovanObject CreateNorvovanObject()
		{
			return new NorvovanObject(norvovanContext, this);
		}

		public COM.INorvovanUploadItem CreateNorvovanUploadItem()
		{
			return new NorvovanUploadItem(norvovanContext, this);
		}

		public COM.INorvovanActionNotify CreateNorvovanActionNotify()
		{
			return new NorvovanActionNotify(norvovanContext, this);
		}

		public COM.INorvovanLink CreateNorvovanLink()
		{
			return new NorvovanLink(norvovanContext, this);
		}

		public COM.INorvovanRecipient CreateNorvovanRecipient()
		{
			return new NorvovanRecipient(norvovanContext, this);
		}

		public COM.INorvovanSubjectMaker CreateNorvovanSubjectMaker()
		{
			return new NorvovanSubjectMaker(norvovanContext, this);
		}

		public COM.INorvovanRequest CreateNorvovanRequest()
		{
			return new NorvovanRequest(norvovanContext, this);
		}

		/// <summary>
		/// COM-facing overload. It casts the request to NorvovanRequest, so a request of any other
		/// type throws InvalidCastException, which is not caught here. The response is handed back
		/// through its COM interface.
		/// </summary>
		public COM.INorvovanResult ParseResponse(string pageUrl, ref COM.INorvovanRequest request, out COM.INorvovanResponse response)
		{
			NorvovanRequest req = (NorvovanRequest)request;
			NorvovanResponse res;
			COM.INorvovanResult result = ParseResponse(pageUrl, ref req, out res);
			response = (COM.INorvovanResponse)res;
			return result;
		}

		public COM.INorvovanBrowserDialog CreateNorvovanBrowserDialog()
		{
			return new NorvovanBrowserDialog(norvovanContext, this);
		}

		public COM.INorvovanBrowserQueryString CreateNorvovanBrowserQueryString()
		{
			return new NorvovanBrowserQueryString(norvovanContext, this);
		}

		public COM.INorvovanKeyData CreateNorvovanKeyData()
		{
			return new NorvovanKeyData(norvovanContext, this);
		}

		public COM.INorvovanKeyDataItem CreateNorvovanKeyDataItem()
		{
			return new NorvovanKeyDataItem(norvovanContext, this);
		}
		#endregion Factory

		#region File Support
		/// <summary>
		/// When dstFileName is blank, dstFilePath is taken as a full file path and split:
		/// "C:\Temp\a.pdf" is saved as "a.pdf" in "C:\Temp". Otherwise the two are combined.
		/// Exceptions from the split, such as an invalid path, are reported as internal exceptions.
		/// </summary>
		public COM.INorvovanResult DownloadFile(string srcFileUrl, string dstFilePath, string dstFileName = null)
		{
			string funcSignature = "BririTec.NorvovanClient.ModuleLicenseCheck";
			COM.INorvovanResult result = new NorvovanResult();

			try
			{
				var docs = new NorvovanDocument(norvovanContext, this);
				int downloadedBytes;
				string qDstFilePath = dstFilePath;
				string qDstFileName = dstFileName;

				if (string.IsNullOrWhiteSpace(dstFileName))
				{
					qDstFilePath = Path.GetDirectoryName(dstFilePath);
					qDstFileName = Path.GetFileName(dstFilePath);
				}

				result = Download(srcFileUrl, qDstFilePath, qDstFileName, out downloadedBytes);
			}
			catch (Exception e)
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
				result.AddException(e);
			}

			return result;
		}
		#endregion File Support

		//
		//	Implementation
		//

		#region Protected Internals
		public NorvovanResult ModuleLicenseCheck(COM.EnumNorvovanExtraModule module)
		{
			// Confirms that an extra module is enabled; a result without errors means enabled.
			string funcSignature = "BririTec.NorvovanClient.ModuleLicenseCheck";
			var result = new NorvovanResult();

			// For EnumNorvovanExtraModule.BririTec only, a host whose entry assembly carries one
			// specific Guid attribute and whose main module is NorvovanClient.exe passes without a
			// server call. Any failure in that probe, such as no entry assembly or no Guid
			// attribute, is swallowed and the server check runs instead.
			if (module == COM.EnumNorvovanExtraModule.BririTec)
			{
				try
				{
					var asm = Assembly.GetEntryAssembly();
					var id = ((GuidAttribute)asm.GetCustomAttributes(typeof(GuidAttribute), true)[0]).Value.ToUpper();
					switch (id)
					{
						case "53421E18-E424-4FC3-902D-529C0D7A3EE7":
							if (asm.ManifestModule.Name == "NorvovanClient.exe")
								return result;
							break;
						default:
							break;
					}
				}
				catch { }
			}

			try
			{
				// The request text is "module|nonce". The nonce is four random bytes read as an
				// unsigned integer modulo 1,000,000, so module value 3 with nonce 456789 gives
				// "3|456789", and the expected hash changes on every call.
				var nonceBytes = new byte[4];
				using (var rng = new RNGCryptoServiceProvider())
					rng.GetBytes(nonceBytes);
				var request = string.Format("{0}|{1}", ((int)module).ToString(), (BitConverter.ToUInt32(nonceBytes, 0) % 1000000).ToString());
				var norvovanRequest = new NorvovanRequest(norvovanContext, this);
				norvovanRequest.SetIcFilterParameter("Request", request);
				NorvovanResponse response;
				result = ParseResponse(NorvovanBaseUrl + "/ICFilter/ModuleCheck", ref norvovanRequest, out response);

				if (result.HasErrors)
					return result;

				// verify the correctness of the responde in a secure way
				string y = NorvovanUtility.HashingSha1(request + response.IcFilterValue + "MODULE_CHECK_SALT_PLACEHOLDER");
				// The module counts as enabled only when the value is "1" and the result equals
				// the SHA-1 of request, value and the fixed salt string. Otherwise
				// Error_ExtraModuleNotEnabled is added with the module's localized label.
				if (y != response.IcFilterResult || response.IcFilterValue != "1")
				{
					string extraModuleName = Library.Instance.language.Label(module);
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_ExtraModuleNotEnabled, funcSignature, new object[] { extraModuleName });
				}
			}
			catch (Exception e)
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
				result.AddException(e);
			}

			return result;
		}

		/// <summary>
		/// The name includes the site id and the port, so site 3 on port 443 gives
		/// "IcFilterSession3p443", keeping sessions for different sites or ports on one host apart.
		/// A null base Uri makes the format throw, and null is returned.
		/// </summary>
		public string IcFilterSessionCookieName
		{
			get
			{
				try
				{
					return string.Format("{0}{1}p{2}", "IcFilterSession", idSite, norvovanBaseUri.Port);
				}
				catch
				{
					return null;
				}
			}
		}
		/// <summary>
		/// The session cookie exists in two forms: the plain name and the same name with "X". A
		/// non-blank "X" value wins; otherwise the plain value, or "", is returned.
		/// SetSessionCookiesAndRemoteData decides which one is filled.
		/// </summary>
		public string IcFilterSessionCookieValue
		{
			get
			{
				var cookieName = IcFilterSessionCookieName;
				var value1 = norvovanContext.cookie.GetCookieValue(NorvovanBaseUri, cookieName, "");
				var value2 = norvovanContext.cookie.GetCookieValue(NorvovanBaseUri, cookieName + "X", "");
				if (!string.IsNullOrWhiteSpace(value2))
				{
					value1 = value2;
				}
				return value1;
			}
		}

		/// <summary>
		/// Only the port distinguishes license ticket cookies, as in "NorvovanTicketp443". Null
		/// comes back if the base Uri is null.
		/// </summary>
		public string LicenseTicketCookieName
		{
			get
			{
				try
				{
					return string.Format("{0}{1}",
						"NorvovanTicketp", norvovanBaseUri.Port);
				}
				catch
				{
					return null;
				}
			}
		}

		public string LicenseTicketCookieValue
		{
			get
			{
				var cookieName = LicenseTicketCookieName;
				return norvovanContext.cookie.GetCookieValue(NorvovanBaseUri, cookieName, "");
			}
		}



		/// <summary>
		/// Size 0 is passed for fixed-size types, -1 marks unbounded long text, and short text gets
		/// the configured maximum length. Unknown or unlisted types become adVariant.
		/// </summary>
		internal void norvovanDataTypeToADODBDataType(COM.EnumNorvovanDataType norvovanDataType,
			out DataTypeEnum adodbDataType,
			out int adodbSize)
		{
			switch (norvovanDataType)
			{
				case COM.EnumNorvovanDataType.BooleanType:
					adodbDataType = DataTypeEnum.adBoolean;
					adodbSize = 0;
					break;
				case COM.EnumNorvovanDataType.DateTimeType:
					adodbDataType = DataTypeEnum.adDBTimeStamp;
					adodbSize = 0;
					break;
				case COM.EnumNorvovanDataType.DecimalType:
					adodbDataType = DataTypeEnum.adDouble;
					adodbSize = 0;
					break;
				case COM.EnumNorvovanDataType.IntegerType:
					adodbDataType = DataTypeEnum.adInteger;
					adodbSize = 0;
					break;
				case COM.EnumNorvovanDataType.LongTextType:
					adodbDataType = DataTypeEnum.adLongVarWChar;
					adodbSize = -1;
					break;
				case COM.EnumNorvovanDataType.ShortTextType:
					adodbDataType = DataTypeEnum.adVarWChar;
					adodbSize = Limit_ShortTextType_MaximumLength_UnicodeChars;
					break;
				// Enum and object lists are stored as unbounded long text, like LongTextType.
				case COM.EnumNorvovanDataType.EnumListType:
					adodbDataType = DataTypeEnum.adLongVarWChar;
					adodbSize = -1;
					break;
				case COM.EnumNorvovanDataType.ObjectListType:
					adodbDataType = DataTypeEnum.adLongVarWChar;
					adodbSize = -1;
					break;
				case COM.EnumNorvovanDataType.Unknown:
				default:
					adodbDataType = DataTypeEnum.adVariant;
					adodbSize = 0;
					break;
			}
		}

		/// <summary>
		/// Names are trimmed and compared in lower case, and system columns get fixed types. Any
		/// other name goes through ParseXmlAttrName's prefix rules, so "int_budget" becomes
		/// adInteger and "text_notes" adLongVarWChar. "idlanguage" gets size 50 here, whereas
		/// ParseXmlAttrName classes it as short text, which would give the configured maximum.
		/// </summary>
		internal void columnNameToADODBDataType(string columnName,
			out DataTypeEnum adodbDataType,
			out int adodbSize)
		{
			string columnNameLC = columnName.Trim().ToLower();
			string xmlAttrName;
			COM.EnumNorvovanDataType dt;

			switch (columnNameLC)
			{
				case "idobject":
					adodbDataType = DataTypeEnum.adInteger;
					adodbSize = 0;
					break;
				case "datecreation":
					adodbDataType = DataTypeEnum.adDBTimeStamp;
					adodbSize = 0;
					break;
				case "datemodify":
					adodbDataType = DataTypeEnum.adDBTimeStamp;
					adodbSize = 0;
					break;
				case "idclass":
					adodbDataType = DataTypeEnum.adInteger;
					adodbSize = 0;
					break;
				case "classname":
					adodbDataType = DataTypeEnum.adVarWChar;
					adodbSize = Limit_ShortTextType_MaximumLength_UnicodeChars;
					break;
				case "idstatus":
					adodbDataType = DataTypeEnum.adInteger;
					adodbSize = 0;
					break;
				case "statusname":
					adodbDataType = DataTypeEnum.adVarWChar;
					adodbSize = Limit_ShortTextType_MaximumLength_UnicodeChars;
					break;
				case "title":
					adodbDataType = DataTypeEnum.adLongVarWChar;
					adodbSize = -1;
					break;
				case "idlanguage":
					adodbDataType = DataTypeEnum.adVarWChar;
					adodbSize = 50;
					break;
				case "flagprivate":
					adodbDataType = DataTypeEnum.adBoolean;
					adodbSize = 0;
					break;
				case "idowner":
					adodbDataType = DataTypeEnum.adInteger;
					adodbSize = 0;
					break;
				case "lock":
					adodbDataType = DataTypeEnum.adInteger;
					adodbSize = 0;
					break;
				default:
					// The boolean result is ignored. Unrecognized names keep dt as Unknown and so
					// become adVariant columns.
					ParseXmlAttrName(columnNameLC, out xmlAttrName, out dt);
					norvovanDataTypeToADODBDataType(dt, out adodbDataType, out adodbSize);
					break;
			}
		}

		/// <summary>
		/// Appends a nullable field whose type and size come from the column name. ADO allows
		/// appending fields only while the recordset is closed, so this must run before the
		/// recordset is opened.
		/// </summary>
		internal void appendAdodbRecordsetColumn(Recordset rs, string norvovanColumnName)
		{
			DataTypeEnum adodbDataType;
			int size;
			columnNameToADODBDataType(norvovanColumnName, out adodbDataType, out size);
			rs.Fields.Append(norvovanColumnName, adodbDataType, size, FieldAttributeEnum.adFldMayBeNull,
				System.Reflection.Missing.Value);
		}

		/// <summary>
		/// Same as the overload above, except that the type comes from the given data type, so the
		/// ADO column name can differ from the source attribute.
		/// </summary>
		internal void appendAdodbRecordsetColumn(Recordset rs, string adoColumnName, COM.EnumNorvovanDataType norvovanDataType)
		{
			DataTypeEnum adodbDataType;
			int size;
			norvovanDataTypeToADODBDataType(norvovanDataType, out adodbDataType, out size);
			rs.Fields.Append(adoColumnName, adodbDataType, size, FieldAttributeEnum.adFldMayBeNull,
				System.Reflection.Missing.Value);
		}

		#endregion Protected Internals

		#region Login Details
		/// <summary>
		/// The user name and password are trimmed and lowercased before hashing, so the digest
		/// matches only if the server hashes the same lowercased values. The digest is the SHA-1 of
		/// name, IP address, SHA-1(name + password) and ticket, using the IP address and ticket
		/// from CheckCurrentUser. It is posted to /ICFilter/ValidateEx with the license ticket
		/// cookie value; the password itself is not sent.
		/// </summary>
		protected NorvovanResult Login(
			string userName,
			string password,
			string ipAddress,
			string ticket,
			out int idSubject,
			string xmlRemoteClientInfo)
		{
			string funcSignature = "BririTec.NorvovanClient.Login()";
			var result = new NorvovanResult();
			idSubject = 0;

			//	LowerCase user name and password
			userName = userName.Trim().ToLower();
			// LoginEx1 replaces a null password with "" before calling, so Trim always has a
			// string.
			password = password.Trim().ToLower();

			if (string.IsNullOrEmpty(userName) || password == null)
			{
				//	don't blame bad parameters
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_LoginFailure, funcSignature, new object[] { });
				return result;
			}

			string clientIp = null;
			// The parsed client IP is forwarded only as RemoteIpAddr; the digest keeps the IP
			// address returned by CheckCurrentUser.
			if (!string.IsNullOrWhiteSpace(xmlRemoteClientInfo))
			{
				var doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xmlRemoteClientInfo);
				try
				{
					clientIp = doc.SelectSingleNode("//ClientIpAddress").InnerText;
				}
				catch
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidParameter, funcSignature, new object[] { "xmlRemoteClientInfo" });
					return result;
				}
			}

			var request = new NorvovanRequest(norvovanContext, this);
			NorvovanResponse response = null;

			// A user begins with $ may not be a Norvovan user so we must turn it off
			string user;
			// Only the part after a leading "$" is encoded, so "$svc" is sent as "$" followed by
			// EncodeUCN("svc"). The digest still uses the raw lowercased name.
			if (userName.StartsWith("$"))
				user = "$" + NorvovanUtility.EncodeUCN(userName.Substring(1));
			else
				user = NorvovanUtility.EncodeUCN(userName);
			// crypt password
			string shaPasswd = NorvovanUtility.HashingSha1(userName + password);
			// response = user + ip + passwd_crypted + ticket
			string digest = NorvovanUtility.HashingSha1(userName + ipAddress + shaPasswd + ticket);

			string licenseTicket = LicenseTicketCookieValue;
			request.SetIcFilterParameter("User", user);
			request.SetIcFilterParameter("IdSite", idSite.ToString());
			request.SetIcFilterParameter("IpAddr", ipAddress);
			request.SetIcFilterParameter("Ticket", ticket);
			request.SetIcFilterParameter("Digest", digest);
			request.SetIcFilterParameter("LicenseTicket", licenseTicket);
			if (!string.IsNullOrWhiteSpace(clientIp))
				request.SetIcFilterParameter("RemoteIpAddr", clientIp);

			result = ParseResponse(NorvovanBaseUrl + "/ICFilter/ValidateEx", ref request, out response);
			if (result.HasErrors)
				return result;

			// extract IdSubject and verify
			int result2 = Convert.ToInt32(response.IcFilterValue.Substring(0, 1));
			if (result2 > 0)
			{
				// login failure
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_LoginFailure, funcSignature, new object[] { });
				return result;
			}

			// Same layout as in the integrated flow: 8 hex digits of subject id after the status
			// digit, and a session key made of everything after the first character.
			int loginIdSubject = int.Parse(response.IcFilterValue.Substring(1, 8), NumberStyles.HexNumber);
			var loginFilterSessionKey = response.IcFilterValue.Substring(1);
			var loginTicket = response.GetIcFilterTokenValue("TICKET", "");
			var loginSlot = response.GetIcFilterTokenValue("SLOT", "0");
			var loginVersion = response.GetIcFilterTokenValue("FILTER_VERSION", "");
			var loginRemoteSecurityToken = response.GetIcFilterTokenValue("REMOTE_SECURITY_TOKEN", "");

			// A missing SLOT defaults to "0" here too, so the server must send it for login to
			// succeed.
			if (loginSlot == "0")
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_NoMoreUsersSlotAvailable, funcSignature, new object[] { });
				return result;
			}
			if (loginIdSubject > 0)
			{
				//	obtain an updated environment version code from ICFilter...
				result = SetSessionCookiesAndRemoteData(NorvovanBaseUri,
					loginVersion,
					loginFilterSessionKey,
					loginTicket,
					loginRemoteSecurityToken,
					clientIp,
					xmlRemoteClientInfo);

				idSubject = loginIdSubject;
			}
			else
			{

				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_UserNotAuthenticated, funcSignature, new object[] { "norvovanBaseUrl" });
			}
			return result;
		}


		/// <summary>
		/// Administrator login on behalf of another account. The digest is built from the
		/// administrator's lowercased name and password exactly as in the other Login. The target
		/// account is sent both as IdSubject and as the encoded User, to
		/// /ICFilter/ValidateTargetUser. On success idSubject and userName are replaced with the
		/// account in the reply.
		/// </summary>
		protected NorvovanResult Login(
			string adminUserName,
			string adminPassword,
			string ipAddress,
			string ticket,
			ref int idSubject,
			ref string userName,
			string xmlRemoteClientInfo = "")
		{
			string funcSignature = "BririTec.NorvovanClient.Login()";
			var result = new NorvovanResult();

			//	LowerCase user names and password
			adminUserName = adminUserName.Trim().ToLower();
			adminPassword = adminPassword.Trim().ToLower();
			// userName must be non-null here; LoginWithAdministratorCredentialEx1 turns blank
			// names into "" before calling.
			userName = userName.Trim().ToLower();

			if (string.IsNullOrEmpty(adminUserName) || adminPassword == null)
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_LoginFailure, funcSignature, new object[] { });
				return result;
			}

			string clientIp = null;
			if (!string.IsNullOrWhiteSpace(xmlRemoteClientInfo))
			{
				var doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xmlRemoteClientInfo);
				try
				{
					clientIp = doc.SelectSingleNode("//ClientIpAddress").InnerText;
				}
				catch
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidParameter, funcSignature, new object[] { "xmlRemoteClientInfo" });
					return result;
				}
			}

			var request = new NorvovanRequest(norvovanContext, this);
			NorvovanResponse response = null;

			string adminUser = NorvovanUtility.EncodeUCN(adminUserName);
			string user;
			// A user begins with $ may not be a Norvovan user so we must turn it off
			if (userName.StartsWith("$"))
				user = "$" + NorvovanUtility.EncodeUCN(userName.Substring(1));
			else
				user = NorvovanUtility.EncodeUCN(userName);
			// crypt password
			string shaPasswd = NorvovanUtility.HashingSha1(adminUserName + adminPassword);
			// response = user + ip + passwd_crypted + ticket
			string digest = NorvovanUtility.HashingSha1(adminUserName + ipAddress + shaPasswd + ticket);
			string licenseTicket = LicenseTicketCookieValue;

			request.SetIcFilterParameter("AdminUser", adminUser);
			// idSubject is sent as decimal text, which is "0" when only a name was given.
			request.SetIcFilterParameter("IdSubject", idSubject.ToString());
			request.SetIcFilterParameter("User", user);
			request.SetIcFilterParameter("IpAddr", ipAddress);
			request.SetIcFilterParameter("Ticket", ticket);
			request.SetIcFilterParameter("Digest", digest);
			request.SetIcFilterParameter("LicenseTicket", licenseTicket);
			if (!string.IsNullOrWhiteSpace(clientIp))
				request.SetIcFilterParameter("RemoteIpAddr", clientIp);

			result = ParseResponse(NorvovanBaseUrl + "/ICFilter/ValidateTargetUser", ref request, out response);
			if (result.HasErrors)
				return result;

			// extract IdSubject and verify
			int result2 = Convert.ToInt32(response.IcFilterValue.Substring(0, 1));
			if (result2 > 0)
			{
				// login failure
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_LoginFailure, funcSignature, new object[] { });
				return result;
			}

			int loginIdSubject = int.Parse(response.IcFilterValue.Substring(1, 8), NumberStyles.HexNumber);
			var loginFilterSessionKey = response.IcFilterValue.Substring(1);
			var loginTicket = response.GetIcFilterTokenValue("TICKET", "");
			var loginUser = response.GetIcFilterTokenValue("USERNAME", "");
			var loginSlot = response.GetIcFilterTokenValue("SLOT", "0");
			var loginVersion = response.GetIcFilterTokenValue("FILTER_VERSION", "");
			var loginRemoteSecurityToken = response.GetIcFilterTokenValue("REMOTE_SECURITY_TOKEN", "");

			if (loginSlot == "0")
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_NoMoreUsersSlotAvailable, funcSignature, new object[] { });
				return result;
			}
			if (loginIdSubject > 0)
			{
				//	obtain an updated environment version code from ICFilter...
				result = SetSessionCookiesAndRemoteData(NorvovanBaseUri,
					loginVersion,
					loginFilterSessionKey,
					loginTicket,
					loginRemoteSecurityToken,
					clientIp,
					xmlRemoteClientInfo);

				idSubject = loginIdSubject;
				userName = NorvovanUtility.DecodeUNC(loginUser);
			}
			else
			{

				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_UserNotAuthenticated, funcSignature, new object[] { "norvovanBaseUrl" });
			}
			return result;
		}


		/// <summary>
		/// filterVersion chooses one of two cookie layouts. An empty version keeps the session and
		/// the license ticket as persistent cookies under their plain names. Any other version
		/// stores the session in the persistent "X" cookie, blanks the plain session cookie and
		/// keeps the license ticket only as a session cookie. Logout clears the session by calling
		/// this with empty values.
		/// </summary>
		protected NorvovanResult SetSessionCookiesAndRemoteData(Uri baseUri,
			string filterVersion,
			string icFilterSessionValue,
			string licenseTicketValue,
			string remoteSecurityToken = "",
			string remoteIpAddress = "",
			string xmlRemoteClientInfo = "")
		{
			string funcSignature = "BririTec.NorvovanClient.setSessionCookiesAndRemoteData()";
			var result = new NorvovanResult();
			var icFilterCookieName = IcFilterSessionCookieName;
			var licenseCookieName = LicenseTicketCookieName;

			if (filterVersion == "")
			{
				norvovanContext.cookie.SetPersistentCookie(baseUri, icFilterCookieName, icFilterSessionValue);
				norvovanContext.cookie.SetPersistentCookie(baseUri, licenseCookieName, licenseTicketValue);
			}
			else
			{
				norvovanContext.cookie.SetPersistentCookie(baseUri, icFilterCookieName + "X", icFilterSessionValue);
				norvovanContext.cookie.SetSessionCookie(baseUri, icFilterCookieName, "");

				norvovanContext.cookie.SetSessionCookie(baseUri, licenseCookieName, licenseTicketValue);
			}

			// Remote data is cleared first and refilled only when both a remote IP address and a
			// remote security token are given. An IP address without a token leaves everything
			// cleared and returns Error_LoginRemoteSecurityToken, with the cookies above already
			// written.
			this.remoteSecurityToken = "";
			this.remoteIpAddress = "";
			remoteClientInfo = "";
			if (!string.IsNullOrWhiteSpace(remoteIpAddress))
			{
				if (!string.IsNullOrWhiteSpace(remoteSecurityToken))
				{
					this.remoteSecurityToken = remoteSecurityToken;
					this.remoteIpAddress = remoteIpAddress;
					remoteClientInfo = xmlRemoteClientInfo;
				}
				else
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_LoginRemoteSecurityToken, funcSignature, new object[] { });
				}
			}

			return result;
		}

		/// <summary>
		/// Clears remote state without touching any cookies; called when an existing session is
		/// reused for a local caller.
		/// </summary>
		protected void ResetRemoteData()
		{
			remoteSecurityToken = "";
			remoteIpAddress = "";
			remoteClientInfo = "";
		}

		/// <summary>
		/// Runs the full CheckCurrentUser only for its result and drops the outputs; no login is
		/// attempted here.
		/// </summary>
		protected NorvovanResult CheckCurrentUserWithLoginChance()
		{
			int idSubject;
			string loginUserName;
			string loginIpAddress;
			string loginTicket;
			int flagTeamSystemID;
			var result = CheckCurrentUser(out idSubject,
				out loginUserName,
				out loginIpAddress,
				out loginTicket,
				out flagTeamSystemID);
			return result;
		}
		#endregion Login Details

		/// <summary>
		/// pageUrl must pass GetBaseUrl. The request defaults to POST and carries the context's
		/// cookies for that URL, the context's proxy and the KNOSCALLER header. Keep-alive and the
		/// 100-continue handshake are off, so the body is sent at once on a fresh connection.
		/// UploadFile and Download change the method or keep-alive afterwards.
		/// </summary>
		internal NorvovanResult BuildHttpWebRequest(string pageUrl, out HttpWebRequest req)
		{
			var result = new NorvovanResult();
			req = null;
			Uri reqUri = null;
			string reqUrl;

			// Base Url
			result = NorvovanUtility.GetBaseUrl(pageUrl, out reqUrl);
			if (result.HasErrors)
				return result;

			try
			{
				reqUri = new Uri(pageUrl);
				req = (HttpWebRequest)WebRequest.Create(reqUri);
				req.Method = "POST";
			}
			catch (Exception e)
			{
				result.AddException(e);
				return result;
			}

			result = norvovanContext.cookie.SetRequestCookie(pageUrl, req);
			if (result.HasErrors)
				return result;

			req.KeepAlive = false;
			req.ServicePoint.Expect100Continue = false;
			req.ProtocolVersion = HttpVersion.Version11;
			req.Headers.Add("KNOSCALLER", "BririTec");

			return norvovanContext.proxy.SetRequestProxy(req);
		}


		/// <summary>
		/// Sends the current session cookie value, the site id and the license ticket to
		/// /ICFilter/ClientInfo and reads the reply's tokens. The login ticket and IP address are
		/// filled before the success test, so callers receive them even when nobody is logged in;
		/// the login flows rely on this to build their digest. flagTeamSystemID goes through
		/// ParseHelper.TryParseInt with 0 as fallback.
		/// </summary>
		internal NorvovanResult CheckCurrentUser(out int idSubject,
			out string userName,
			out string loginIpAddress,
			out string loginTicket,
			out int flagTeamSystemID)
		{
			string funcSignature = "BririTec.NorvovanClient.GetBaseUrl()";
			var result = new NorvovanResult();

			idSubject = 0;
			userName = "";
			loginIpAddress = "";
			loginTicket = "";
			flagTeamSystemID = 0;
			var request = new NorvovanRequest(norvovanContext, this);
			request.SetIcFilterParameter("IcFilterSession", IcFilterSessionCookieValue);
			request.SetIcFilterParameter("IdSite", idSite.ToString());
			request.SetIcFilterParameter("LicenseTicket", LicenseTicketCookieValue);

			string clientInfoPageUrl = NorvovanBaseUrl + "/ICFilter/ClientInfo";
			NorvovanResponse response;
			result = ParseResponse(clientInfoPageUrl, ref request, out response);
			if (result.HasErrors)
				return result; // Parse Response already has added some return codes...
			try
			{
				userName = NorvovanUtility.DecodeUNC(response.GetIcFilterTokenValue("USERNAME", ""));
				bool bFlagSlot = false;
				// A missing SLOT token counts as a free slot here, because the default is "1",
				// unlike in the login replies.
				if (response.GetIcFilterTokenValue("SLOT", "1") == "1")
					bFlagSlot = true;
				loginTicket = response.GetIcFilterTokenValue("LOGINTICKET", "");
				loginIpAddress = response.GetIcFilterTokenValue("LOGINIPADDR", "");
				flagTeamSystemID = Helpers.ParseHelper.TryParseInt(response.GetIcFilterTokenValue("TEAMSYSTEM_ID", ""), 0);

				// Any first character other than '0' means no authenticated session. An empty
				// value throws and ends in the catch below.
				if (response.IcFilterValue[0] != '0')
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_UserNotAuthenticated, funcSignature, new object[] { });
					return result;
				}
				if (!bFlagSlot)
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_NoMoreUsersSlotAvailable, funcSignature, new object[] { });
					return result;
				}

				// The subject id comes from the local session cookie, not from the reply: its
				// first 8 hex characters, so "0000002A" gives 42. A shorter cookie throws, and
				// idSubject and userName are reset.
				var cookieValue = IcFilterSessionCookieValue;
				var idSubjectStr = cookieValue.Substring(0, 8);
				idSubject = int.Parse(idSubjectStr, NumberStyles.HexNumber);
				return result;
			}
			catch (Exception e)
			{
				idSubject = 0;
				userName = "";
				result.AddException(e);
			}
			return result;
		}


		/// <summary>
		/// Uploads one file as multipart/form-data to ICUploader.dll, with at most two attempts.
		/// After the file is open, a stream failure or an error reply other than access denied
		/// triggers one retry with a longer timeout, unless the user aborted. Each attempt rechecks
		/// the file and the session and rebuilds the request with a new boundary. idDoc is reset to
		/// 0 at the start of each attempt and set only from a server reply.
		/// </summary>
		public NorvovanResult UploadFile(int idObject,
			ref int idDoc,
			string filePath,
			NameValueCollection form,
			NameValueCollection queryParam,
			UploadFileProgressHandler uploadProgressHandler)
		{
			string funcSignature = "BririTec.NorvovanClient.UploadFile()";
			var result = new NorvovanResult();

			for (int attemptCount = 0; attemptCount < 2; attemptCount++)
			{
				result = new NorvovanResult();
				idDoc = 0;

				// Validate file to upload
				FileInfo inFile;
				long length;
				try
				{
					inFile = new FileInfo(filePath);
					length = inFile.Length;
					// The size check applies only when the limit is above 0, and it compares
					// strictly, so a file exactly at the limit is accepted.
					if (Limit_Upload_MaxFileSize_Bytes > 0)
					{
						if (length > Limit_Upload_MaxFileSize_Bytes)
						{
							result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_FileSizeLimitExceeded, "Limit_UploadMaxFileSize = " + Limit_Upload_MaxFileSize_Bytes.ToString() + " bytes", null);
							return result;
						}
					}
				}
				catch (Exception e)
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_FileNotFound, funcSignature, new object[] { filePath });
					result.AddException(e);
					return result;
				}

				// Check pre-requisites
				result = CheckCurrentUserWithLoginChance();
				if (!result.NoErrors)
					return result;

				// Build the url and query strings
				var urlsb = new StringBuilder();
				var querysb = new StringBuilder();

				try
				{
					urlsb.Append(NorvovanBaseUrl);
					urlsb.Append("/norvovan/isapi/ICUploader.dll?ContentTypeXML=1");
					// Keys are appended as given and only values are URL-encoded. A null
					// queryParam throws and is reported as Error_InvalidParameters.
					for (int i = 0; i < queryParam.Count; i++)
					{
						urlsb.Append("&" + queryParam.GetKey(i) + "=" + HttpUtility.UrlEncode(queryParam.Get(i)));
					}
				}
				catch (Exception e)
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidParameters, funcSignature, new object[] { "queryParam" });
					result.AddException(e);
					return result;
				}

				// Build the form's content-length
				long contentLength = 0;
				// The boundary is eight dashes followed by a GUID with its dashes removed. Each
				// form field becomes its own part, and the file goes last under the field name
				// FileData, with its bare file name and an octet-stream type.
				string boundary = "--------" + Guid.NewGuid().ToString().Replace("-", "");
				string header = "--" + boundary + "\r\n";
				querysb = new StringBuilder();
				if (form != null)
				{
					for (int i = 0; i < form.Count; i++)
					{
						querysb.Append(header);

						querysb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n",
							form.GetKey(i), form.Get(i));
					}
				}
				querysb.Append(header);
				querysb.AppendFormat("Content-Disposition: form-data; name=\"FileData\"; filename=\"{0}\"\r\n", System.IO.Path.GetFileName(filePath));
				querysb.AppendFormat("Content-Type: application/octet-stream\r\n\r\n");
				var strHeader = querysb.ToString();
				byte[] headerBytes = System.Text.Encoding.UTF8.GetBytes(strHeader);
				// ContentLength must equal the bytes written exactly: the UTF-8 header, the file
				// length and the 48-byte trailer. A 1,000-byte file with a 180-byte header gives
				// 1,228. The file must keep its size until the write loop ends.
				contentLength += headerBytes.Length;
				contentLength += length;
				string strTrailer = "\r\n--" + boundary + "--\r\n";
				byte[] trailerBytes = System.Text.Encoding.UTF8.GetBytes(strTrailer);
				contentLength += trailerBytes.Length;

				// Create the HttpWebRequest
				HttpWebRequest req;
				result = BuildHttpWebRequest(urlsb.ToString(), out req);
				if (result.HasErrors)
				{
					return result;
				}
				req.Accept = "*/*";
				req.ContentType = "multipart/form-data; boundary=" + boundary;
				req.ContentLength = contentLength;
				req.Method = "POST";
				// Keep-alive is switched back on for uploads, overriding BuildHttpWebRequest. With
				// AllowWriteStreamBuffering on, HttpWebRequest keeps the written body in memory so
				// it can resend it when needed.
				req.KeepAlive = true;
				req.AllowWriteStreamBuffering = true;

				// Determine the buffer size to best send upload progress...
				long bufferLength = GetUploadBufferSize(length);
				var buffer = new byte[bufferLength];
				long uploadPageCount = (long)System.Math.Ceiling((double)length / (double)(buffer.Length));
				long fileLength = 0;
				int progressPercentage = 0;
				int cumul = 0;
				bool bFileOpen = false;
				bool bUploadAborted = false;
				int byteRead = 0;
				// The old start time makes the first chunk always pass the interval test, so
				// progress is reported right after the first write.
				var lastUploadProgressTickCount = new DateTime(2000, 1, 1);
				// One second divided by the frequency, so 100 ms at 10 Hz.
				var progressInterval = TimeSpan.FromMilliseconds(1000.0 / Limit_Upload_ProgressFrequency_Hertz);

				// Open and read file by chunks, and perform Upload...
				try
				{
					var r = new BinaryReader(inFile.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
					try
					{
						fileLength = inFile.Length;
						// An empty file is rejected only here, after the session check; the
						// finally below still disposes the reader.
						if (fileLength <= 0)
						{
							result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_FileToUploadIsEmpty, funcSignature, new object[] { });
							return result;
						}
						bFileOpen = true;
						long timeoutMs;
						// The first attempt allows length/10 plus 20 seconds, so 120,000 ms for
						// 1,000,000 bytes; the retry allows length plus 30 seconds, so 1,030,000
						// ms. Both are capped at 24 hours (86,400,000 ms), which keeps the int
						// cast in range.
						if (attemptCount == 0)
							timeoutMs = (fileLength / 10) + 20000;
						else
							timeoutMs = fileLength + 30000;
						if (timeoutMs > 24 * 3600 * 1000)
							timeoutMs = 24 * 3600 * 1000;
						req.Timeout = (int)timeoutMs;
						using (var uploadStream = req.GetRequestStream())
						{

							uploadStream.Write(headerBytes, 0, headerBytes.Length);

							//	Upload Progress Notification 0%
							try
							{
								// The empty catch swallows any exception from the handler, so a
								// failing callback neither stops the upload nor reports an error.
								// Setting the abort flag to true ends the upload with
								// Error_OperationAborted.
								bUploadAborted = false;
								if (uploadProgressHandler != null)
									uploadProgressHandler(0, 0, ref bUploadAborted);

								if (bUploadAborted == true)
								{
									result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_OperationAborted, funcSignature, new object[] { });
									return result;
								}
							}
							catch { }

							//	perform upload...
							while (!bUploadAborted && ((byteRead = r.Read(buffer, 0, buffer.Length)) > 0))
							{
								uploadStream.Write(buffer, 0, byteRead);
								// The percentage is taken before the current chunk is added, so it
								// lags by one chunk. For a 1,000,000-byte file in 100,000-byte
								// chunks, the report after the third chunk says 20% while cumul is
								// 300,000.
								progressPercentage = (int)Math.Floor(cumul * 100.0 / fileLength);
								cumul += byteRead;

								//	Upload Progress Notification: x%
								try
								{
									if (uploadProgressHandler != null)
									{
										bUploadAborted = false;
										// Callbacks are throttled to the progress interval; chunks
										// written inside the interval get no callback.
										if ((DateTime.Now - lastUploadProgressTickCount) > progressInterval)
										{
											uploadProgressHandler(progressPercentage, cumul, ref bUploadAborted);
											lastUploadProgressTickCount = DateTime.Now;
										}
									}
									if (bUploadAborted == true)
									{
										result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_OperationAborted, funcSignature, new object[] { });
										return result;
									}
								}
								catch { }
							}

							//	Footer
							uploadStream.Write(trailerBytes, 0, trailerBytes.Length);

							//	Upload Progress Notification 100%
							try
							{
								// The final 100% report passes the whole file length and is sent
								// even if earlier reports were throttled.
								bUploadAborted = false;
								if (uploadProgressHandler != null)
									uploadProgressHandler(100, (int)fileLength, ref bUploadAborted); // FINAL

								if (bUploadAborted == true)
								{
									result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_OperationAborted, funcSignature, new object[] { });
									return result;
								}
							}
							catch { }
						}
					}
					finally
					{
						if (r != null) r.Dispose();
					}
				}
				catch (Exception e)
				{
					// Exceptions before the file opened become Error_FileOpenFailure. After
					// opening, the first non-aborted failure retries the loop and the second is
					// reported as an internal exception.
					if (!bFileOpen)
					{
						result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_FileOpenFailure, funcSignature, new object[] { });
					}
					else
					{
						if ((attemptCount == 0) && (!bUploadAborted))
							continue;
						else
							result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, funcSignature, new object[] { });
					}
					result.AddException(e);
					return result;
				}

				// Get Http Response
				var response = new NorvovanResponse();
				// The response is read only after the request stream has been closed, which
				// completes the body. A negative FaultCode is treated as access denied and is
				// never retried.
				NorvovanResult result1 = response.ParsePageResponse(norvovanContext, req);
				if (result1.HasErrors)
				{
					if (response.FaultCode < 0) //	ACCESS_DENIED
					{
						result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_AccessDenied, null, new object[] { });
						result.Append(result1);
					}
					else
					{
						if ((attemptCount == 0) && (!bUploadAborted))
							continue;
						else
						{
							result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_FileNotUploaded, funcSignature, new object[] { });
							result.Append(result1);
						}
					}
					return result;
				}

				// Get and check IdObject and IdDoc...
				int idObjectTemp;
				// A reply without IdObject defaults to the requested id and so passes the check.
				// IdDoc must be present and above zero; otherwise Error_InvalidServerResponse is
				// added and idDoc keeps the value read.
				response.GetSoapItem("IdObject", out idObjectTemp, idObject);
				response.GetSoapItem("IdDoc", out idDoc, 0);
				if ((idObject != idObjectTemp) || (idDoc <= 0))
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidServerResponse, funcSignature, new object[] { });
				}
				return result;
			}
			// never reached
			result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_WhileUploading, funcSignature, new object[] { });
			return result;
		}

		/// <summary>
		/// Splits the file into about as many chunks as the progress frequency, clamped to
		/// 4,096..131,072 bytes. At 10 Hz, 20,000 bytes gives 2,000, raised to 4,096; 500,000 gives
		/// 50,000; 10,000,000 gives 1,000,000, lowered to 131,072.
		/// </summary>
		protected long GetUploadBufferSize(long fileSize)
		{
			const long minimumBufferLength = 4096;
			const long maximumBufferLength = 128 * 1024;

			double bufferLengthD = Math.Floor(fileSize / (double)Limit_Upload_ProgressFrequency_Hertz);
			if (bufferLengthD < minimumBufferLength)
				bufferLengthD = minimumBufferLength;
			if (bufferLengthD > maximumBufferLength)
				bufferLengthD = maximumBufferLength;
			return (long)Math.Floor(bufferLengthD);
		}

		/// <summary>
		/// Known system columns and the typed prefixes return true with a lowercased columnName, so
		/// "Int_Cost" gives "int_cost" as IntegerType; smallint_ columns are treated as booleans.
		/// Any other name keeps its original spelling and is accepted only when the view has a
		/// column of that name with IdAttr below zero, whose type is then taken. Otherwise the
		/// result is false with Unknown, which is also what a null or blank name ends up as.
		/// </summary>
		internal bool ParseXmlAttrName(string xmlAttrName, NorvovanView view,
			out string columnName,
			out COM.EnumNorvovanDataType dataType)
		{
			dataType = COM.EnumNorvovanDataType.Unknown;
			if (string.IsNullOrWhiteSpace(xmlAttrName))
				xmlAttrName = "";
			columnName = xmlAttrName.ToLower();
			switch (columnName)
			{
				case "idobject":
					dataType = COM.EnumNorvovanDataType.IntegerType;
					break;
				case "datecreation":
					dataType = COM.EnumNorvovanDataType.DateTimeType;
					break;
				case "datemodify":
					dataType = COM.EnumNorvovanDataType.DateTimeType;
					break;
				case "idclass":
					dataType = COM.EnumNorvovanDataType.IntegerType;
					break;
				case "classname":
					dataType = COM.EnumNorvovanDataType.ShortTextType;
					break;
				case "idstatus":
					dataType = COM.EnumNorvovanDataType.IntegerType;
					break;
				case "statusname":
					dataType = COM.EnumNorvovanDataType.ShortTextType;
					break;
				case "title":
					dataType = COM.EnumNorvovanDataType.LongTextType;
					break;
				case "idlanguage":
					dataType = COM.EnumNorvovanDataType.ShortTextType;
					break;
				case "language":
					dataType = COM.EnumNorvovanDataType.ShortTextType;
					break;
				case "eventtext":
					dataType = COM.EnumNorvovanDataType.LongTextType;
					break;
				case "flagprivate":
					dataType = COM.EnumNorvovanDataType.BooleanType;
					break;
				case "idowner":
					dataType = COM.EnumNorvovanDataType.IntegerType;
					break;
				case "lock":
					dataType = COM.EnumNorvovanDataType.IntegerType;
					break;
				default:
					// New Dynamic columns from ssoKPI v7.7
					if (columnName.StartsWith("smallint_"))
						dataType = COM.EnumNorvovanDataType.BooleanType;
					else if (columnName.StartsWith("datetime_"))
						dataType = COM.EnumNorvovanDataType.DateTimeType;
					else if (columnName.StartsWith("int_"))
						dataType = COM.EnumNorvovanDataType.IntegerType;
					else if (columnName.StartsWith("float_"))
						dataType = COM.EnumNorvovanDataType.DecimalType;
					else if (columnName.StartsWith("varchar_"))
						dataType = COM.EnumNorvovanDataType.ShortTextType;
					else if (columnName.StartsWith("text_"))
						dataType = COM.EnumNorvovanDataType.LongTextType;
					else if (columnName.StartsWith("enum_"))
						dataType = COM.EnumNorvovanDataType.EnumListType;
					else if (columnName.StartsWith("object_"))
						dataType = COM.EnumNorvovanDataType.ObjectListType;
					else
					{
						//	Retro Compatibility with 
						//	KMEX_Projets!title
						//	KEvents!eventText
						columnName = xmlAttrName;
						// The view lookup uses the name as given, not lowercased.
						if (view != null)
						{
							COM.INorvovanViewCol viewCol = view.GetItemByName(xmlAttrName);
							if ((viewCol != null) && (viewCol.IdAttr < 0))
							{
								dataType = viewCol.DataType;
								return true;
							}
						}

						//	Unrecognized dynamic columns
						return false;
					}
					break;
			}
			return true;
		}

		/// <summary>
		/// Overload without a view, so only fixed names and prefixes are recognized;
		/// columnNameToADODBDataType relies on this.
		/// </summary>
		internal bool ParseXmlAttrName(string xmlAttrName, out string columnName, out COM.EnumNorvovanDataType dataType)
		{
			return ParseXmlAttrName(xmlAttrName, null, out columnName, out dataType);
		}



		/// <summary>
		/// A URL that does not start with "http", in any case, is treated as a server path and
		/// prefixed with NorvovanBaseUrl, as with "/docs/a.pdf". The request goes through
		/// BuildHttpWebRequest for session cookies and proxy, then switches to GET. The target file
		/// is created or overwritten, and downloadedBytes counts the bytes written.
		/// </summary>
		internal COM.INorvovanResult Download(string url, string dstFilePath, string dstFileName, out int downloadedBytes)
		{
			COM.INorvovanResult result = new NorvovanResult();
			string funcSignature = "BririTec.NorvovanDocuments.Download()";
			downloadedBytes = 0;

			// Check URL...
			if (url.IndexOf("http", StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				url = NorvovanBaseUrl + url;
			}

			HttpWebRequest req;
			result = BuildHttpWebRequest(url, out req); // Must do for authentication, and compatibility with "https://" !!

			if (result.HasErrors)
				return result;
			HttpWebResponse res = null;
			try
			{
				req.Method = "GET";
				res = (HttpWebResponse)req.GetResponse();
				int readBytes;
				byte[] srcbuffer = new byte[1048576];

				using (Stream sourceStream = res.GetResponseStream())
				{
					using (Stream destinationStream = File.Create(Path.Combine(dstFilePath.Trim(), dstFileName.Trim())))
					{
						do
						{
							// The loop also writes the final zero-length read, which adds nothing,
							// and stops once the stream reports its end.
							readBytes = sourceStream.Read(srcbuffer, 0, srcbuffer.Length);
							destinationStream.Write(srcbuffer, 0, readBytes);
							downloadedBytes = downloadedBytes + readBytes;
						}
						while (readBytes > 0);
					}
				}
				return result;
			}
			catch (WebException e)
			{
				// mainly no access
				try
				{
					// A WebException without a response, such as a connection failure, makes the
					// cast or the property access throw, so "?" is reported for both status and
					// description.
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_ServerCommunicationRequestError, funcSignature, new object[] { ((HttpWebResponse)e.Response).StatusCode.ToString(), ((HttpWebResponse)e.Response).StatusDescription });
				}
				catch
				{
					result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_ServerCommunicationRequestError, funcSignature, new object[] { "?", "?" });
				}
				result.AddException(e);
				return result;
			}
			catch (Exception e)
			{
				result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidServerResponse, funcSignature, new object[] { });
				result.AddException(e);
				return result;
			}
			finally
			{
				try
				{
					// The response is closed on every path; errors while closing are ignored so
					// they cannot replace the result.
					if (res != null) res.Close();
				}
				catch { }
			}
		}

		/// <summary>
		/// Central request path. It resolves pageUrl and decides whether it is a filter request,
		/// confirming the session first for ordinary pages. It then posts the request's XML
		/// document as UTF-8 text/xml and parses the reply with the filter or the page parser. The
		/// request is passed by ref and always has its filter parameters cleared afterwards, so the
		/// same object can carry new parameters on the next call.
		/// </summary>
		internal NorvovanResult ParseResponse(string pageUrl, ref NorvovanRequest request, out NorvovanResponse response)
    {
      // Because this constant is true, every request carries the process's default credentials,
      // and a proxy without credentials is given them too.
      const bool kEnforceUseDefaultCredentials = true;

      string funcSignature = "BririTec.NorvovanClient.ParseResponse()";
      response = new NorvovanResponse();
      bool useDefaultNetworkCrendetial = kEnforceUseDefaultCredentials;

      string reqUrl;
      // A URL that GetBaseUrl rejects is treated as relative and combined with the request's base
      // URL. Only a failed combination ends the call, returning GetBaseUrl's errors.
      NorvovanResult result = NorvovanUtility.GetBaseUrl(pageUrl, out reqUrl);
      if (result.HasErrors)
      {
        // relative path??
        HttpHelper.UrlCombine(request.NorvovanBaseUrl, pageUrl, "", out pageUrl);
        if (pageUrl == null)
          return result;
      }

      //	Automatically detect what are ICFilter requests and encode properly...
      bool isIcFilterRequest = false;
      try
      {
        var url = new Uri(pageUrl);
        // A path starting "/ICFilter/" or a query starting "?ICFilterRedirect=1" marks a filter
        // request, and a trailing "?" is then trimmed, so a URL ending "Ticket?" is sent ending
        // "Ticket". The comparison is case-sensitive, so "/icfilter/" paths count as ordinary
        // pages.
        if (url.AbsolutePath.StartsWith("/ICFilter/") || url.Query.StartsWith("?ICFilterRedirect=1"))
        {
          isIcFilterRequest = true;
          pageUrl = pageUrl.TrimEnd('?');	//	in case it was added unnecesarly to avoid URL parsing errors making it ICFilter request...
        }
      }
      catch (Exception e)
      {
        result.AddException(e);
        return result;
      }

      //	Login check if not needed
      if ((!isIcFilterRequest) &&
        (!pageUrl.Contains("/Key_Data.asp")) &&
        (!pageUrl.Contains("/Security_LoginEx.asp")))
      {
        // The session check is skipped for filter requests, Key_Data.asp and Security_LoginEx.asp.
        // The check itself posts to /ICFilter/ClientInfo through this method, so exempting filter
        // requests keeps it from calling itself without end. Security_LoginEx.asp is the
        // team-system login call that creates a session.
        result = CheckCurrentUserWithLoginChance();
        if (result.HasErrors)
          return result;
      }

      //	Create Http Web Request...
      HttpWebRequest req;
      result = BuildHttpWebRequest(pageUrl, out req);
      if (result.HasErrors)
        return result;

      // Filter parameters are encoded into the HttpWebRequest only for filter requests; ordinary
      // pages get just the XML body.
      if (isIcFilterRequest)
        request.EncodeIcFilterParameters(ref req);

      try
      {
        if (useDefaultNetworkCrendetial)
        {
          req.UseDefaultCredentials = true;
          if ((req.Proxy != null) && (req.Proxy.Credentials == null))
            req.Proxy.Credentials = CredentialCache.DefaultCredentials;
        }

        // convert outgoing xml string in a byte array and send it...
        byte[] pageBytes = System.Text.Encoding.UTF8.GetBytes(request.XmlDoc.InnerXml);
        // ContentLength comes from the UTF-8 bytes, not from the string length, so non-ASCII text
        // is counted correctly.
        req.ContentLength = pageBytes.Length;
        req.ContentType = "text/xml";

        // Set some reasonable limits on resources used by this request
        req.Timeout = Limit_HttpRequest_Timeout_Millisecs;

        using (Stream stream = req.GetRequestStream())
        {
          stream.Write(pageBytes, 0, pageBytes.Length);
          stream.Close();
        }
      }
      catch (Exception e)
      {
        result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_ServerCommunicationRequestError, funcSignature, new object[] { });
        result.AddException(e);
        return result;
      }
      finally
      {
        //	Clear ICFilter parameters after the request has been send...
        request.ClearIcFilterParameters();
      }

      // The parser is chosen by the same filter detection as above.
      if (isIcFilterRequest)
        result = response.ParseFilterResponse(norvovanContext, req);
      else
        result = response.ParsePageResponse(norvovanContext, req);

      return result;
    }

		#region Fields
		/// <summary>
		/// Shared with every object the factory methods create; its cookie store holds the session
		/// and license ticket cookies.
		/// </summary>
		protected NorvovanContext norvovanContext;
		protected Uri norvovanBaseUri;
		protected string norvovanBaseUrl;
		/// <summary>
		/// These three remote fields are set together only by SetSessionCookiesAndRemoteData when
		/// both a remote IP and a token are present. They are cleared together otherwise, and by
		/// ResetRemoteData.
		/// </summary>
		private string remoteSecurityToken;
		private string remoteClientInfo;
		private string remoteIpAddress;
		protected int limit_Upload_MaxFileSize_Bytes;
		protected int limit_Upload_ProgressFrequency_Hertz;
		protected int limit_HttpRequest_Timeout_Millisecs;
		internal bool option_ShortTextType_Overflow_ReturnedAsError;
		internal int default_NorvovanObjectSelector_PageSize;
		private COM.INorvovanDataFormat default_NorvovanDataFormat;
		/// <summary>
		/// Part of the session cookie name, and sent as IdSite in password logins and session
		/// checks.
		/// </summary>
		private int idSite;
		/// <summary>
		/// Default of 200 characters, used as the ADODB size for short text columns.
		/// </summary>
		internal int limit_ShortTextType_MaximumLength_UnicodeChars = 200;
		/// <summary>
		/// Static, so every client returns the same value from Empty_DateTime.
		/// </summary>
		internal static DateTime empty_DateTime = new DateTime(1900, 1, 1, 0, 0, 0);
		#endregion Fields
  }
}
