// Stand-in for the Norvovan document-management server, the library's host, which can't be had
// here. It listens on http://127.0.0.1:<port>/ and answers the calls BririTec makes from an
// in-memory store seeded from NorvovanData.xml beside it: the ICFilter session calls (Ticket,
// ValidateEx, ValidateTargetUser, ClientInfo, Logout; ModuleCheck, the licence server, always
// refuses), the TeamSystem sign-in service and Security_LoginEx, and the SOAP pages of the
// selectors (Subjects_Items rows also carry IdGroups, as ",10,11,", to search a group's members).
// Pages other than Security_LoginEx are refused without a session.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace NorvovanServer
{
	/// <summary>A record of a table: attribute name to text value, names matched ignoring case.</summary>
	public class Row : Dictionary<string, string>
	{
		public Row() : base(StringComparer.OrdinalIgnoreCase) { }

		public Row(IDictionary<string, string> source) : base(source, StringComparer.OrdinalIgnoreCase) { }

		public string Get(string name)
		{
			string value;
			return TryGetValue(name, out value) ? value : "";
		}

		public int GetInt(string name)
		{
			int value;
			int.TryParse(Get(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return value;
		}
	}

	public partial class NorvovanServer : IDisposable
	{
		private const string FilterVersion = "8.4.0";
		/// <summary>Attributes kept in the store and never sent in a row.</summary>
		private static readonly string[] hiddenAttributes = { "PasswordHash", "Administrator", "TeamSystemId" };

		private class Session
		{
			public string Key, LoginTicket, LoginIp, LicenseTicket;
			public Row Subject;
		}

		private readonly HttpListener listener = new HttpListener();
		private readonly Dictionary<string, List<Row>> tables = new Dictionary<string, List<Row>>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		/// <summary>Login tickets handed out, with the address they were given to.</summary>
		private readonly Dictionary<string, string> tickets = new Dictionary<string, string>();
		/// <summary>TeamSystem grants by IpCode: the subject and the temporary key.</summary>
		private readonly Dictionary<string, KeyValuePair<Row, string>> ssoGrants = new Dictionary<string, KeyValuePair<Row, string>>();
		private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
		private delegate IEnumerable<XElement> Page(Dictionary<string, XmlElement> parameters, Session session);
		private readonly Dictionary<string, Page> pages;

		public NorvovanServer() : this(Path.Combine(Path.GetDirectoryName(new Uri(typeof(NorvovanServer).Assembly.CodeBase).LocalPath), "NorvovanData.xml"))
		{
		}

		public NorvovanServer(string dataFile)
		{
			foreach (XElement table in XDocument.Load(dataFile).Root.Elements())
			{
				tables[table.Name.LocalName] = table.Elements("row")
					.Select(r => new Row(r.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value))).ToList();
			}
			foreach (Row subject in Table("Subjects"))
			{
				subject["PasswordHash"] = PasswordHash(subject.Get("Subject"), subject.Get("Password"));
				subject.Remove("Password");
			}
			pages = new Dictionary<string, Page>(StringComparer.OrdinalIgnoreCase)
			{
				{ "Security_LoginEx", SecurityLoginEx },
				{ "Actions_Items", (p, s) => Select(Join(Table("Actions"), ActionNames), p, "IdWorkflow") },
				{ "Attributes_Items", (p, s) => Select(Join(Table("Attributes"), ClassList), p) },
				{ "ClassAttributes_Items", ClassAttributesItems },
				{ "Classes_Items", (p, s) => Select(Join(Table("Classes"), WorkflowName), p) },
				{ "AttrEnumValues_Items", AttrEnumValuesItems },
				{ "Statuses_Items", (p, s) => Select(Table("Statuses"), p, "IdWorkflow") },
				{ "Subjects_Items", (p, s) => Select(Join(Table("Subjects"), GroupList), p) },
				{ "Workflows_Items", (p, s) => Select(Table("Workflows"), p) },
			};
			AddObjectPages();
		}

		public string BaseUrl { get; private set; }

		public void Start(int port)
		{
			BaseUrl = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(BaseUrl + "/");
			listener.Start();
			var thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 500;
					Reply(context, "text/plain", e.ToString());
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			string name = Path.GetFileNameWithoutExtension(path);
			if (path.StartsWith("/ICFilter/", StringComparison.OrdinalIgnoreCase))
			{
				Reply(context, "text/plain", Filter(name, context.Request));
			}
			else if (path.EndsWith("/sso.aspx/LoginApi", StringComparison.OrdinalIgnoreCase))
			{
				Reply(context, "application/json", LoginApi(context.Request));
			}
			else if (!HandleObjectRequest(context, path))
			{
				Page page;
				Session session = SessionOf(context.Request);
				var parameters = new Dictionary<string, XmlElement>(StringComparer.OrdinalIgnoreCase);
				var envelope = new XmlDocument();
				envelope.Load(context.Request.InputStream);
				foreach (XmlElement element in envelope.DocumentElement.SelectNodes("//Request/*"))
				{
					parameters[element.Name] = element;
				}
				if (!pages.TryGetValue(name, out page))
				{
					context.Response.StatusCode = 404;
					Reply(context, "text/plain", "Not found: " + path);
					return;
				}
				XElement[] fault = null;
				XElement response = null;
				if (session == null && name != "Security_LoginEx")
				{
					fault = Fault(20023, "Access denied: no session", name);
				}
				else
				{
					try
					{
						response = new XElement("Response", page(parameters, session));
					}
					catch (Exception e)
					{
						fault = Fault(20014, e.Message, name);
					}
				}
				Reply(context, "text/xml", Envelope(fault, response));
			}
		}

		private static void Reply(HttpListenerContext context, string contentType, string text)
		{
			byte[] body = Encoding.UTF8.GetBytes(text);
			context.Response.ContentType = contentType + "; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		#region Sessions and logins

		private string Filter(string name, HttpListenerRequest request)
		{
			string ip = request.RemoteEndPoint.Address.ToString();
			Session session;
			switch (name)
			{
				case "Ticket":
					return "ERROR:0|VALUE:" + NewTicket(ip) + "|";
				case "ModuleCheck":
					// The licence server: no module is ever enabled here.
					return "ERROR:0|VALUE:0|";
				case "ValidateEx":
				case "ValidateTargetUser":
					Row user = FindUser(DecodeUcn(Header(request, name == "ValidateEx" ? "User" : "AdminUser")));
					string ticket = Header(request, "Ticket");
					string ticketIp;
					if (user == null || !tickets.TryGetValue(ticket, out ticketIp) ||
						!string.Equals(Header(request, "Digest"), Sha1(user.Get("Subject").ToLower() + ticketIp + user.Get("PasswordHash") + ticket), StringComparison.OrdinalIgnoreCase))
					{
						return "ERROR:0|VALUE:1|";
					}
					if (name == "ValidateTargetUser")
					{
						int idSubject = int.Parse(Header(request, "IdSubject"));
						user = user.Get("Administrator") != "1" ? null : idSubject > 0
							? Table("Subjects").FirstOrDefault(s => s.GetInt("IdSubject") == idSubject)
							: FindUser(DecodeUcn(Header(request, "User")));
						if (user == null)
						{
							return "ERROR:0|VALUE:1|";
						}
					}
					tickets.Remove(ticket);
					session = OpenSession(user, ticket, ticketIp);
					return "ERROR:0|VALUE:0" + session.Key + "|TICKET:" + session.LicenseTicket + "|SLOT:1|FILTER_VERSION:" + FilterVersion +
						"|USERNAME:" + EncodeUcn(user.Get("Subject")) + "|";
				case "ClientInfo":
					if (sessions.TryGetValue(Header(request, "IcFilterSession"), out session))
					{
						return "ERROR:0|VALUE:0" + session.Key + "|SLOT:1|USERNAME:" + EncodeUcn(session.Subject.Get("Subject")) +
							"|LOGINTICKET:" + session.LoginTicket + "|LOGINIPADDR:" + session.LoginIp + "|TEAMSYSTEM_ID:1|";
					}
					// Not logged in: the ticket and address for a login.
					return "ERROR:0|VALUE:1|SLOT:1|LOGINTICKET:" + NewTicket(ip) + "|LOGINIPADDR:" + ip + "|TEAMSYSTEM_ID:1|";
				case "Logout":
					session = SessionOf(request);
					if (session != null)
					{
						sessions.Remove(session.Key);
					}
					return "ERROR:0|VALUE:0|FILTER_VERSION:" + FilterVersion + "|";
				default:
					return "ERROR:1;Unknown filter call " + name + "|";
			}
		}

		/// <summary>The TeamSystem sign-in service: checks the user's password and grants a temporary key.</summary>
		private string LoginApi(HttpListenerRequest request)
		{
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			var form = HttpUtility.ParseQueryString(body);
			Row user = Table("Subjects").FirstOrDefault(s => string.Equals(s.Get("TeamSystemId"), form["TeamSystemId"], StringComparison.OrdinalIgnoreCase));
			if (user == null || user.Get("PasswordHash") != PasswordHash(user.Get("Subject"), form["Password"]))
			{
				return "{\"StatusCode\":\"0\",\"IsAuthenticated\":false,\"IdSubject\":0}";
			}
			string ipCode = NewHex(8), key = NewHex(16);
			ssoGrants[ipCode] = new KeyValuePair<Row, string>(user, key);
			return string.Format("{{\"StatusCode\":\"0\",\"IsAuthenticated\":true,\"IdSubject\":{0},\"Key\":\"{1}\",\"IpCode\":\"{2}\"}}",
				user.GetInt("IdSubject"), key, ipCode);
		}

		private IEnumerable<XElement> SecurityLoginEx(Dictionary<string, XmlElement> parameters, Session current)
		{
			KeyValuePair<Row, string> grant;
			string ticket = Param(parameters, "Ticket"), ticketIp;
			if (!ssoGrants.TryGetValue(Param(parameters, "TS_SSO_IpCode"), out grant) || !tickets.TryGetValue(ticket, out ticketIp) ||
				!string.Equals(Param(parameters, "TS_SSO_Key"), Sha1(ticket + grant.Value), StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("TeamSystem authentication refused");
			}
			ssoGrants.Remove(Param(parameters, "TS_SSO_IpCode"));
			tickets.Remove(ticket);
			Session session = OpenSession(grant.Key, ticket, ticketIp);
			return new[] {
				new XElement("IdSubject", grant.Key.GetInt("IdSubject")),
				new XElement("SecurityToken", session.Key),
				new XElement("FilterVersion", FilterVersion),
				new XElement("LicenseTicket", session.LicenseTicket) };
		}

		private Session OpenSession(Row subject, string loginTicket, string loginIp)
		{
			var session = new Session
			{
				Key = subject.GetInt("IdSubject").ToString("X8") + NewHex(24),
				LoginTicket = loginTicket,
				LoginIp = loginIp,
				LicenseTicket = NewHex(16),
				Subject = subject
			};
			sessions[session.Key] = session;
			return session;
		}

		/// <summary>The session named by one of the request's cookies.</summary>
		private Session SessionOf(HttpListenerRequest request)
		{
			Session session = null;
			foreach (Cookie cookie in request.Cookies)
			{
				if (cookie.Name.StartsWith("IcFilterSession") && sessions.TryGetValue(cookie.Value, out session))
				{
					break;
				}
			}
			return session;
		}

		private Row FindUser(string name)
		{
			return Table("Subjects").FirstOrDefault(s => s.Get("FlagSubject") == "1" && string.Equals(s.Get("Subject"), name, StringComparison.OrdinalIgnoreCase));
		}

		private string NewTicket(string ip)
		{
			// 24 hex digits: the password change cipher wants a ticket of 8 mod 16 digits.
			string ticket = NewHex(24);
			tickets[ticket] = ip;
			return ticket;
		}

		private string NewHex(int digits)
		{
			var bytes = new byte[digits / 2];
			random.GetBytes(bytes);
			return Hex(bytes);
		}

		/// <summary>ICFilter headers carry their value as "&lt;value&gt;".</summary>
		private static string Header(HttpListenerRequest request, string name)
		{
			return (request.Headers[name] ?? "").TrimStart('<').TrimEnd('>');
		}

		private static string EncodeUcn(string text)
		{
			return string.Concat(text.Select(c => "\\u" + ((int)c).ToString("x4")));
		}

		private static string DecodeUcn(string text)
		{
			return string.Concat(text.Split(new[] { "\\u" }, StringSplitOptions.RemoveEmptyEntries)
				.Select(code => (char)int.Parse(code, NumberStyles.HexNumber)));
		}

		internal static string PasswordHash(string subject, string password)
		{
			return Sha1(subject.Trim().ToLower() + (password ?? "").Trim().ToLower());
		}

		internal static string Sha1(string text)
		{
			using (var sha1 = SHA1.Create())
			{
				return Hex(sha1.ComputeHash(Encoding.GetEncoding("ISO-8859-1").GetBytes(text)));
			}
		}

		internal static string Hex(byte[] bytes)
		{
			return string.Concat(bytes.Select(b => b.ToString("X2")));
		}

		#endregion

		#region Selector pages

		private List<Row> Table(string name)
		{
			List<Row> table;
			if (!tables.TryGetValue(name, out table))
			{
				tables[name] = table = new List<Row>();
			}
			return table;
		}

		/// <summary>Copies of the rows with the attributes that join adds to each.</summary>
		private static IEnumerable<Row> Join(IEnumerable<Row> rows, Action<Row> join)
		{
			return rows.Select(r => { var copy = new Row(r); join(copy); return copy; });
		}

		private void ActionNames(Row action)
		{
			action["StatusNameFrom"] = RowById("Statuses", "IdStatus", action.GetInt("IdStatusFrom")).Get("StatusName");
			action["StatusNameTo"] = RowById("Statuses", "IdStatus", action.GetInt("IdStatusTo")).Get("StatusName");
		}

		private void ClassList(Row attribute)
		{
			attribute["IdClassList"] = string.Join(",", Table("ClassAttributes").Where(c => c.Get("IdAttr") == attribute.Get("IdAttr")).Select(c => c.Get("IdClass")));
		}

		private void WorkflowName(Row classRow)
		{
			classRow["WorkflowName"] = RowById("Workflows", "IdWorkflow", classRow.GetInt("IdWorkflow")).Get("WorkflowName");
		}

		private Row RowById(string table, string idName, int id)
		{
			return Table(table).FirstOrDefault(r => r.GetInt(idName) == id) ?? new Row();
		}

		private IEnumerable<XElement> ClassAttributesItems(Dictionary<string, XmlElement> parameters, Session session)
		{
			int idClass = int.Parse(Param(parameters, "IdClass"));
			var ids = new HashSet<string>(Table("ClassAttributes").Where(c => c.GetInt("IdClass") == idClass).Select(c => c.Get("IdAttr")));
			return Select(Join(Table("Attributes").Where(a => ids.Contains(a.Get("IdAttr"))), ClassList), parameters)
				.Concat(new[] { new XElement("FlagTitle", RowById("Classes", "IdClass", idClass).GetInt("FlagTitle")) });
		}

		private IEnumerable<XElement> AttrEnumValuesItems(Dictionary<string, XmlElement> parameters, Session session)
		{
			// IdAttr is a number, or {AttrName}.
			string idAttr = Param(parameters, "IdAttr");
			if (idAttr.StartsWith("{"))
			{
				idAttr = Table("Attributes").Where(a => "{" + a.Get("AttrName") + "}" == idAttr).Select(a => a.Get("IdAttr")).FirstOrDefault() ?? "-1";
			}
			return Select(Table("Enums").Where(e => idAttr == "" || e.Get("IdAttr") == idAttr), parameters);
		}

		/// <summary>
		/// One page of rows: those that match SearchExpression (and the filter parameters, where
		/// above 0), ordered by OrderBy, PageSize rows a page (0 for all) from PageNumber.
		/// </summary>
		private IEnumerable<XElement> Select(IEnumerable<Row> rows, Dictionary<string, XmlElement> parameters, params string[] filters)
		{
			var search = new SearchExpression(Param(parameters, "SearchExpression"));
			foreach (string filter in filters)
			{
				int value;
				if (int.TryParse(Param(parameters, filter), out value) && value > 0)
				{
					rows = rows.Where(r => r.GetInt(filter) == value).ToList();
				}
			}
			List<Row> found = SearchExpression.Order(rows.Where(search.Matches), Param(parameters, "OrderBy")).ToList();
			int pageSize, pageNumber;
			int.TryParse(Param(parameters, "PageSize"), out pageSize);
			int.TryParse(Param(parameters, "PageNumber"), out pageNumber);
			if (pageSize <= 0)
			{
				pageSize = Math.Max(found.Count, 1);
				pageNumber = 1;
			}
			pageNumber = Math.Max(pageNumber, 1);
			return new[] {
				new XElement("PageNumber", pageNumber),
				new XElement("RecordCount", found.Count),
				new XElement("PageCount", (found.Count + pageSize - 1) / pageSize),
				new XElement("Data", found.Skip((pageNumber - 1) * pageSize).Take(pageSize).Select(ToXml)) };
		}

		private static XElement ToXml(Row row)
		{
			return new XElement("row", row.Where(a => !hiddenAttributes.Contains(a.Key)).Select(a => new XAttribute(a.Key, a.Value)));
		}

		private static string Param(Dictionary<string, XmlElement> parameters, string name)
		{
			XmlElement element;
			return parameters.TryGetValue(name, out element) ? element.InnerText : "";
		}

		private static string Envelope(XElement[] fault, XElement response)
		{
			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
			return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "SOAP-ENV", soap.NamespaceName),
				new XElement(soap + "Body",
					new XElement(soap + "Fault", fault ?? new[] { new XElement("faultcode", 0), new XElement("faultstring", "") }),
					response)).ToString(SaveOptions.DisableFormatting);
		}

		private static XElement[] Fault(int number, string description, string source)
		{
			return new[] {
				new XElement("faultcode", 1),
				new XElement("faultstring", description),
				new XElement("detail", new XElement("error", new XAttribute("Number", number), new XAttribute("Description", description), new XAttribute("Source", source))) };
		}

		#endregion
	}
}
