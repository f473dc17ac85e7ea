// Part of the Norvovan server stand-in (see NorvovanServer.cs): objects with their attributes,
// links and recipients, documents and their versions (the uploader and the catalog), and the
// subject maker's pages. Object_Notify only checks the object: no mail is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NorvovanServer
{
	public partial class NorvovanServer
	{
		private readonly Dictionary<int, byte[]> contents = new Dictionary<int, byte[]>();

		private void AddObjectPages()
		{
			pages["Object_Actions"] = (p, s) => Select(Join(ObjectActions(ObjectOf(p)), ActionNames), p);
			pages["Objects_Add"] = (p, s) => new[] { new XElement("IdObject", NewObject(p, s).Get("IdObject")) };
			pages["Object_SaveEx"] = (p, s) => SaveObject(ObjectOf(p), p);
			pages["Object_Delete"] = (p, s) => new[] { new XElement("ObjectDeletion", DeleteObject(ObjectOf(p), Param(p, "CheckLink") == "1")) };
			pages["Documents_Delete"] = DocumentsDelete;
			pages["Object_ChangeStatusByAction"] = ChangeStatusByAction;
			pages["Object_Notify"] = (p, s) => { ObjectOf(p); return new XElement[0]; };
			pages["Document_EditFile"] = DocumentEditFile;
			pages["Documents_Items"] = (p, s) => Select(Documents(ObjectOf(p)).Where(d => d.Get("IdVersion") == d.Get("CurrentVersion")), p);
			pages["Documents_GetVersion"] = (p, s) => Select(Documents(ObjectOf(p)), p);
			pages["LinksTo_Items"] = (p, s) => { string id = ObjectOf(p).Get("IdObject"); return Select(Join(Table("Links").Where(l => l.Get("IdObjectFrom") == id), LinkTarget), p); };
			pages["Object_GetPermissions"] = (p, s) => { string id = ObjectOf(p).Get("IdObject"); return Select(Join(Table("Recipients").Where(r => r.Get("IdObject") == id), RecipientSubject), p); };
			pages["Subjects_Add"] = SubjectsAdd;
			pages["Subject_Save"] = (p, s) => { SetSubject(RowById("Subjects", "IdSubject", int.Parse(Param(p, "IdSubject"))), p); return new XElement[0]; };
			pages["Subjects_Delete"] = SubjectsDelete;
			pages["Members_Add"] = (p, s) => Members(p, true);
			pages["Members_Delete"] = (p, s) => Members(p, false);
			pages["Subject_ChangePswd"] = SubjectChangePswd;
		}

		/// <summary>The uploader and the catalog, which are no SOAP pages; false for any other request.</summary>
		private bool HandleObjectRequest(HttpListenerContext context, string path)
		{
			bool upload = path.EndsWith("/ICUploader.dll", StringComparison.OrdinalIgnoreCase);
			if (!upload && !path.StartsWith("/NorvoVan_Catalog/", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			if (SessionOf(context.Request) == null)
			{
				context.Response.StatusCode = 403;
				Reply(context, "text/plain", "Access denied: no session");
			}
			else if (upload)
			{
				XElement[] fault = null;
				XElement response = null;
				try
				{
					response = new XElement("Response", Upload(context.Request));
				}
				catch (Exception e)
				{
					fault = Fault(20032, e.Message, "ICUploader");
				}
				Reply(context, "text/xml", Envelope(fault, response));
			}
			else
			{
				// /NorvoVan_Catalog/0/<IdObject>/<IdDoc>/[ticks/]<file name>
				string[] parts = path.Split('/');
				Row document = Table("Documents").FirstOrDefault(d => d.Get("IdObject") == parts[3] && d.Get("IdDoc") == parts[4] && d.Get("IdVersion") == d.Get("CurrentVersion"));
				byte[] body = document == null ? null : contents[document.GetInt("IdVersion")];
				if (body == null)
				{
					context.Response.StatusCode = 404;
					Reply(context, "text/plain", "Not found: " + path);
					return true;
				}
				context.Response.ContentType = "application/octet-stream";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			return true;
		}

		#region Objects

		private Row ObjectOf(Dictionary<string, XmlElement> parameters)
		{
			return ObjectOf(Param(parameters, "IdObject"));
		}

		private Row ObjectOf(string idObject)
		{
			return Table("Objects").FirstOrDefault(o => o.Get("IdObject") == idObject) ?? Fail("Object not found: " + idObject);
		}

		private static Row Fail(string message)
		{
			throw new InvalidOperationException(message);
		}

		private int NextId(string table, string idName)
		{
			return Table(table).Select(r => r.GetInt(idName)).DefaultIfEmpty(0).Max() + 1;
		}

		private static string Now()
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		private Row NewObject(Dictionary<string, XmlElement> parameters, Session session)
		{
			Row classRow = RowById("Classes", "IdClass", int.Parse(Param(parameters, "IdClass")));
			if (classRow.GetInt("IdClass") <= 0)
			{
				Fail("Class not found: " + Param(parameters, "IdClass"));
			}
			var row = new Row
			{
				{ "IdObject", NextId("Objects", "IdObject").ToString() },
				{ "IdClass", classRow.Get("IdClass") },
				{ "ClassName", classRow.Get("ClassName") },
				{ "IdLanguage", "it" },
				{ "IdOwner", session.Subject.Get("IdSubject") },
				{ "DateCreation", Now() },
				{ "Lock", "0" }
			};
			Table("Objects").Add(row);
			SaveObject(row, parameters);
			return row;
		}

		/// <summary>Status (the workflow's start by default), flags, attributes, links and recipients as sent.</summary>
		private IEnumerable<XElement> SaveObject(Row row, Dictionary<string, XmlElement> parameters)
		{
			string idObject = row.Get("IdObject");
			int idStatus = int.Parse(Param(parameters, "IdStatus"));
			if (idStatus <= 0)
			{
				idStatus = RowById("Workflows", "IdWorkflow", RowById("Classes", "IdClass", row.GetInt("IdClass")).GetInt("IdWorkflow")).GetInt("IdStatusStart");
			}
			row["IdStatus"] = idStatus.ToString();
			row["StatusName"] = RowById("Statuses", "IdStatus", idStatus).Get("StatusName");
			row["FlagPrivate"] = Param(parameters, "FlagPrivate");
			row["DateModify"] = Now();
			if (Param(parameters, "IdLanguage") != "")
			{
				row["IdLanguage"] = Param(parameters, "IdLanguage");
			}
			foreach (XElement value in Values(parameters, "Attribute"))
			{
				row[(string)value.Attribute("n") ?? (string)value.Attribute("a")] = (string)value.Attribute("v");
			}

			List<Row> links = Table("Links");
			if (parameters.ContainsKey("LinkList"))
			{
				links.RemoveAll(l => l.Get("IdObjectFrom") == idObject);
			}
			foreach (XElement value in Values(parameters, "LinkList").Concat(Values(parameters, "linkListToAdd")))
			{
				links.Add(new Row {
					{ "IdLink", NextId("Links", "IdLink").ToString() }, { "IdObjectFrom", idObject },
					{ "IdObjectTo", (string)value.Attribute("o") }, { "Url", (string)value.Attribute("u") },
					{ "IdDoc", (string)value.Attribute("f") }, { "LinkDescr", (string)value.Attribute("d") } });
			}
			foreach (XElement value in Values(parameters, "linkListToRemove"))
			{
				// By IdLink, by target object (and document) or by Url.
				links.RemoveAll(l => l.Get("IdObjectFrom") == idObject && (value.Value != "" ? l.Get("IdLink") == value.Value
					: value.Attribute("o") != null ? l.Get("IdObjectTo") == (string)value.Attribute("o") && (value.Attribute("f") == null || l.Get("IdDoc") == (string)value.Attribute("f"))
					: l.Get("Url") == (string)value.Attribute("u")));
			}

			List<Row> recipients = Table("Recipients");
			if (parameters.ContainsKey("SubjectEnum"))
			{
				recipients.RemoveAll(r => r.Get("IdObject") == idObject);
			}
			foreach (XElement value in Values(parameters, "SubjectEnum").Concat(Values(parameters, "SubjectEnumToAdd")))
			{
				if (!recipients.Any(r => r.Get("IdObject") == idObject && r.Get("IdSubject") == value.Value))
				{
					recipients.Add(new Row { { "IdObject", idObject }, { "IdSubject", value.Value }, { "FlagFeedback", "0" } });
				}
			}
			foreach (XElement value in Values(parameters, "SubjectEnumToRemove"))
			{
				recipients.RemoveAll(r => r.Get("IdObject") == idObject && r.Get("IdSubject") == value.Value);
			}
			return new XElement[0];
		}

		/// <summary>The V elements of a &lt;Vs&gt; list, sent as text or as markup.</summary>
		private static IEnumerable<XElement> Values(Dictionary<string, XmlElement> parameters, string name)
		{
			XmlElement element;
			if (!parameters.TryGetValue(name, out element))
			{
				return new XElement[0];
			}
			string xml = element.FirstChild is XmlElement ? element.InnerXml : element.InnerText;
			return xml.Trim() == "" ? new XElement[0] : XElement.Parse(xml).Elements("V");
		}

		/// <summary>1 when deleted; 0 when checkLink is set and another object links to it.</summary>
		private int DeleteObject(Row row, bool checkLink)
		{
			string idObject = row.Get("IdObject");
			if (checkLink && Table("Links").Any(l => l.Get("IdObjectTo") == idObject))
			{
				return 0;
			}
			Table("Objects").Remove(row);
			Table("Links").RemoveAll(l => l.Get("IdObjectFrom") == idObject || l.Get("IdObjectTo") == idObject);
			Table("Recipients").RemoveAll(r => r.Get("IdObject") == idObject);
			Table("Documents").RemoveAll(d => d.Get("IdObject") == idObject);
			return 1;
		}

		private IEnumerable<Row> ObjectActions(Row row)
		{
			int idWorkflow = RowById("Classes", "IdClass", row.GetInt("IdClass")).GetInt("IdWorkflow");
			return Table("Actions").Where(a => a.GetInt("IdWorkflow") == idWorkflow && a.Get("IdStatusFrom") == row.Get("IdStatus"));
		}

		private IEnumerable<XElement> ChangeStatusByAction(Dictionary<string, XmlElement> parameters, Session session)
		{
			Row row = ObjectOf(parameters);
			Row action = ObjectActions(row).FirstOrDefault(a => a.Get("IdAction") == Param(parameters, "IdAction"));
			bool locked = Param(parameters, "CheckObjectUnlock") == "1" &&
				Documents(row).Any(d => d.GetInt("IdUserLock") > 0 && d.Get("IdUserLock") != session.Subject.Get("IdSubject"));
			if (action != null && !locked)
			{
				row["IdStatus"] = action.Get("IdStatusTo");
				row["StatusName"] = RowById("Statuses", "IdStatus", action.GetInt("IdStatusTo")).Get("StatusName");
				row["DateModify"] = Now();
			}
			return new[] { new XElement("ActionExecuted", action != null && !locked ? 1 : 0) };
		}

		private void LinkTarget(Row link)
		{
			link["Title"] = RowById("Objects", "IdObject", link.GetInt("IdObjectTo")).Get("Title");
			Row document = Table("Documents").FirstOrDefault(d => d.Get("IdDoc") == link.Get("IdDoc") && d.Get("IdVersion") == d.Get("CurrentVersion"));
			if (document != null)
			{
				foreach (string name in new[] { "FileName", "DataFileName", "FileDescr", "FileType", "MD5", "IdVersion", "VersionCounter", "Version", "Release", "CurrentVersion", "DateVersion", "FileSize" })
				{
					link[name] = document.Get(name);
				}
			}
		}

		private void RecipientSubject(Row recipient)
		{
			Row subject = RowById("Subjects", "IdSubject", recipient.GetInt("IdSubject"));
			foreach (string name in new[] { "Subject", "FullName", "Description" })
			{
				recipient[name] = subject.Get(name);
			}
		}

		#endregion

		#region Documents

		private IEnumerable<Row> Documents(Row row)
		{
			return Table("Documents").Where(d => d.Get("IdObject") == row.Get("IdObject"));
		}

		private IEnumerable<XElement> DocumentsDelete(Dictionary<string, XmlElement> parameters, Session session)
		{
			var search = new SearchExpression(Param(parameters, "SearchExpression"));
			string idObject = ObjectOf(parameters).Get("IdObject");
			Table("Documents").RemoveAll(d => d.Get("IdObject") == idObject && search.Matches(d));
			return new XElement[0];
		}

		/// <summary>Checks the document out to the session's user.</summary>
		private IEnumerable<XElement> DocumentEditFile(Dictionary<string, XmlElement> parameters, Session session)
		{
			foreach (Row document in Documents(ObjectOf(parameters)).Where(d => d.Get("IdDoc") == Param(parameters, "IdDoc")))
			{
				document["IdUserLock"] = session.Subject.Get("IdSubject");
				document["UserLock"] = session.Subject.Get("Subject");
				document["LocalPath"] = Param(parameters, "LocalPath");
			}
			return new XElement[0];
		}

		/// <summary>
		/// Stores the multipart FileData as a new document (IdDoc 0), a new version (Replace=0) or
		/// over a version's file (Replace=2 or 3, IdVersion or the current one), checking it in.
		/// </summary>
		private IEnumerable<XElement> Upload(HttpListenerRequest request)
		{
			var query = request.QueryString;
			Row row = ObjectOf(query["IdObject"]);
			byte[] data = FileData(request);

			int idDoc = int.Parse(query["IdDoc"] ?? "0");
			List<Row> versions = Documents(row).Where(d => d.GetInt("IdDoc") == idDoc).ToList();
			Row document;
			if (idDoc == 0 || query["Replace"] == "0")
			{
				if (idDoc == 0)
				{
					idDoc = NextId("Documents", "IdDoc");
				}
				else if (versions.Count == 0)
				{
					Fail("Document not found: " + idDoc);
				}
				document = new Row { { "IdObject", row.Get("IdObject") }, { "IdDoc", idDoc.ToString() }, { "IdVersion", NextId("Documents", "IdVersion").ToString() },
					{ "VersionCounter", (versions.Count + 1).ToString() }, { "IdUserLock", "0" }, { "UserLock", "" }, { "LocalPath", "" }, { "TokenCS", "0" } };
				Table("Documents").Add(document);
				if (versions.Count == 0 || query["FlagCurrentVersion"] == "1")
				{
					versions.Add(document);
					versions.ForEach(d => d["CurrentVersion"] = document.Get("IdVersion"));
				}
				else
				{
					document["CurrentVersion"] = versions[0].Get("CurrentVersion");
				}
			}
			else
			{
				string idVersion = query["IdVersion"] ?? versions.Select(d => d.Get("CurrentVersion")).FirstOrDefault();
				document = versions.FirstOrDefault(d => d.Get("IdVersion") == idVersion) ?? Fail("Document not found: " + idDoc);
				versions.ForEach(d => { d["IdUserLock"] = "0"; d["UserLock"] = ""; });
			}
			string name = "(" + document.Get("IdVersion") + ") " + query["FileName"];
			document["FileName"] = document["DataFileName"] = name;
			document["FileDescr"] = query["FileDescr"] ?? "";
			document["FileType"] = query["FileType"] ?? "file";
			document["Version"] = query["Version"] ?? document.Get("Version");
			document["Release"] = query["Release"] ?? document.Get("Release");
			document["DateVersion"] = Now();
			document["FileSize"] = data.Length.ToString();
			foreach (string property in new[] { "FileProp1", "FileProp2", "FileProp3" })
			{
				document[property] = query[property] ?? "";
			}
			using (var md5 = MD5.Create())
			{
				document["MD5"] = Hex(md5.ComputeHash(data));
			}
			contents[document.GetInt("IdVersion")] = data;
			return new[] { new XElement("IdObject", row.Get("IdObject")), new XElement("IdDoc", idDoc) };
		}

		/// <summary>The bytes of the FileData part of a multipart/form-data body.</summary>
		private static byte[] FileData(HttpListenerRequest request)
		{
			byte[] body;
			using (var buffer = new MemoryStream())
			{
				request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			string boundary = request.ContentType.Substring(request.ContentType.IndexOf("boundary=", StringComparison.Ordinal) + 9).Trim('"');
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
			byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
			int at = IndexOf(body, Encoding.ASCII.GetBytes("--" + boundary), 0);
			while (at >= 0)
			{
				int headers = at + delimiter.Length;
				int data = IndexOf(body, headerEnd, headers) + headerEnd.Length;
				int end = IndexOf(body, delimiter, data);
				if (data < headerEnd.Length || end < 0)
				{
					break;
				}
				if (Encoding.UTF8.GetString(body, headers, data - headers).Contains("name=\"FileData\""))
				{
					return body.Skip(data).Take(end - data).ToArray();
				}
				at = end + 2;
			}
			throw new InvalidOperationException("No FileData in the upload");
		}

		private static int IndexOf(byte[] data, byte[] value, int start)
		{
			for (int i = start; i <= data.Length - value.Length; i++)
			{
				int j = 0;
				while (j < value.Length && data[i + j] == value[j])
				{
					j++;
				}
				if (j == value.Length)
				{
					return i;
				}
			}
			return -1;
		}

		#endregion

		#region Subjects

		/// <summary>The comma-enclosed ids of a subject's groups, as ",10,11,", for [IdGroups] LIKE N'%,10,%'.</summary>
		private void GroupList(Row subject)
		{
			subject["IdGroups"] = "," + string.Join(",", Table("Members").Where(m => m.Get("IdSubject") == subject.Get("IdSubject")).Select(m => m.Get("IdGroup"))) + ",";
		}

		private void SetSubject(Row subject, Dictionary<string, XmlElement> parameters)
		{
			if (subject.GetInt("IdSubject") <= 0)
			{
				Fail("Subject not found: " + Param(parameters, "IdSubject"));
			}
			foreach (string name in new[] { "Subject", "FlagSubject", "FullName", "Description", "EMail", "DomainUser" })
			{
				subject[name == "EMail" ? "Email" : name] = Param(parameters, name);
			}
		}

		private IEnumerable<XElement> SubjectsAdd(Dictionary<string, XmlElement> parameters, Session session)
		{
			if (Table("Subjects").Any(s => string.Equals(s.Get("Subject"), Param(parameters, "Subject"), StringComparison.OrdinalIgnoreCase)))
			{
				Fail("Subject already exists: " + Param(parameters, "Subject"));
			}
			var subject = new Row { { "IdSubject", NextId("Subjects", "IdSubject").ToString() }, { "FlagSystem", "0" } };
			SetSubject(subject, parameters);
			Table("Subjects").Add(subject);
			return new[] { new XElement("IdSubject", subject.Get("IdSubject")) };
		}

		private IEnumerable<XElement> SubjectsDelete(Dictionary<string, XmlElement> parameters, Session session)
		{
			foreach (string id in Values(parameters, "SubjectsEnum").Select(v => v.Value))
			{
				Table("Subjects").RemoveAll(s => s.Get("IdSubject") == id);
				Table("Members").RemoveAll(m => m.Get("IdSubject") == id || m.Get("IdGroup") == id);
				Table("Recipients").RemoveAll(r => r.Get("IdSubject") == id);
			}
			return new XElement[0];
		}

		private IEnumerable<XElement> Members(Dictionary<string, XmlElement> parameters, bool add)
		{
			string idGroup = Param(parameters, "IdSubject");
			foreach (string id in Values(parameters, "MembersEnum").Select(v => v.Value))
			{
				Table("Members").RemoveAll(m => m.Get("IdGroup") == idGroup && m.Get("IdSubject") == id);
				if (add)
				{
					Table("Members").Add(new Row { { "IdGroup", idGroup }, { "IdSubject", id } });
				}
			}
			return new XElement[0];
		}

		/// <summary>
		/// The new password hash, sent 3DES-CBC encrypted after the login ticket with keys from the
		/// session user's password hash and the login address and ticket. IdSubject, for an
		/// administrator, names the user whose password is reset.
		/// </summary>
		private IEnumerable<XElement> SubjectChangePswd(Dictionary<string, XmlElement> parameters, Session session)
		{
			string hash = session.Subject.Get("PasswordHash"), ticket = session.LoginTicket, crypted = Param(parameters, "CryptedPswd");
			Row subject = session.Subject;
			if (Param(parameters, "IdSubject") != "")
			{
				subject = session.Subject.Get("Administrator") == "1" ? RowById("Subjects", "IdSubject", int.Parse(Param(parameters, "IdSubject"))) : Fail("Only an administrator resets passwords");
			}
			if (Param(parameters, "Ticket") != ticket || subject.GetInt("IdSubject") <= 0 ||
				!string.Equals(Param(parameters, "Digest"), Sha1(session.LoginIp + hash + crypted + ticket), StringComparison.OrdinalIgnoreCase))
			{
				Fail("Password not changed");
			}
			string keys = Sha1(session.LoginIp + ticket + hash);
			byte[] plain;
			using (var des = TripleDES.Create())
			{
				des.Mode = CipherMode.CBC;
				des.Padding = PaddingMode.None;
				des.IV = Bytes(hash.Substring(8, 16));
				des.Key = Bytes(hash.Substring(24, 16) + keys.Substring(8, 32));
				byte[] cipher = Bytes(crypted);
				plain = des.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
			}
			string message = Hex(plain);
			if (!message.StartsWith(ticket, StringComparison.OrdinalIgnoreCase))
			{
				Fail("Password not changed");
			}
			subject["PasswordHash"] = message.Substring(ticket.Length);
			return new XElement[0];
		}

		private static byte[] Bytes(string hex)
		{
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
		}

		#endregion
	}
}
