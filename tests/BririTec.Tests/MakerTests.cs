/*
 * Exercises the client's object maker, uploads, subject maker and browser query string end to end
 * against the test server. Each test creates its own objects or subjects through the client, then
 * reads them back through object lists, selectors, ADO recordsets or a download to check what the
 * server stored. The object, upload and query tests share one static logged-in client, while the
 * subject tests log in again as an administrator. Several assertions rely on data the server
 * already holds, such as subject 2 in group 10 and the action names of class 1's workflow.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ADODB;
using BririTec.COM;
using BririTec.NET;
using Xunit;

namespace BririTec.Tests
{
	public class MakerTests
	{
		/// <summary>
		/// Initialized once, when the class is first used, so every test here that uses it works in
		/// the same session.
		/// </summary>
		private static readonly TestClient client = TestServer.LoggedIn();

		/// <summary>
		/// Sets IdClass on the caller's maker and creates the object, so any status, link or
		/// recipient already put on that maker goes out with it; callers call Reset first when they
		/// want other values.
		/// </summary>
		private static int NewObject(INorvovanObjectMaker maker)
		{
			int idObject;
			maker.IdClass = 1;
			Assert.True(maker.CreateObject(out idObject).NoErrors);
			return idObject;
		}

		/// <summary>
		/// Writes size bytes of i * 7 cut to a byte (0, 7, ..., 252, then 3 at i = 37) to a
		/// uniquely named file in the temp folder, so that a downloaded copy can be compared byte
		/// for byte.
		/// </summary>
		private static string TempFile(int size)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
			File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
			return path;
		}

		[Fact]
		public void ObjectMaker_CreatesUpdatesMovesAndDeletesAnObject()
		{
			INorvovanObjectMaker maker = client.CreateNorvovanObjectMaker();
			// The first object serves only as a link target and is created before the maker
			// carries any link or recipient.
			int target = NewObject(maker);

			// The second object is created with status 1, one link to the target and one
			// recipient, subject 2.
			maker.Reset();
			maker.IdStatus = 1;
			INorvovanLink link = client.CreateNorvovanLink();
			link.IdObjectTo = target;
			link.Url = null;
			link.LinkDescr = "Contratto collegato";
			maker.LinkEditor.AddValue(link);
			INorvovanRecipient recipient = client.CreateNorvovanRecipient();
			recipient.IdSubject = 2;
			maker.RecipientEditor.AddValue(recipient);
			int idObject = NewObject(maker);

			// The same recipient instance, now subject 3, replaces the whole recipient list, and
			// this update sends no link change.
			maker.Reset();
			maker.IdStatus = 1;
			recipient.IdSubject = 3;
			maker.RecipientEditor.ReplaceAllWithValue(recipient);
			Assert.True(maker.UpdateObject(idObject).NoErrors);

			INorvovanObject norvovanObject = client.CreateNorvovanObject();
			// The link sent at creation must still be there after the update, and both lists are
			// read twice, as items and as an ADO recordset, whose single record and IdSubject 3
			// show that the replacement left one recipient.
			Assert.True(norvovanObject.GetObjectLinks(idObject).NoErrors);
			Assert.Equal(target, norvovanObject.LinkList.GetItem(0).IdObjectTo);
			Assert.Equal("Contratto collegato", norvovanObject.LinkList.GetItem(0).LinkDescr);
			Recordset recordset;
			Assert.True(norvovanObject.LinkList.GetAdoRecordset(out recordset).NoErrors);
			Assert.Equal(1, recordset.RecordCount);
			Assert.True(norvovanObject.GetObjectRecipients(idObject).NoErrors);
			Assert.Equal("Anna Bianchi", norvovanObject.RecipientList.GetItem(0).FullName);
			Assert.True(norvovanObject.RecipientList.GetAdoRecordset(out recordset).NoErrors);
			Assert.Equal(3, recordset.Fields["IdSubject"].Value);

			// RemoveAllValues on both editors empties the lists, so both reads below find zero
			// items.
			maker.Reset();
			maker.RecipientEditor.RemoveAllValues();
			maker.LinkEditor.RemoveAllValues();
			Assert.True(maker.UpdateObject(idObject).NoErrors);
			Assert.True(norvovanObject.GetObjectLinks(idObject).NoErrors);
			Assert.Equal(0, norvovanObject.LinkList.ItemCount);
			Assert.True(norvovanObject.GetObjectRecipients(idObject).NoErrors);
			Assert.Equal(0, norvovanObject.RecipientList.ItemCount);

			INorvovanActionNotify notify = client.CreateNorvovanActionNotify();
			notify.IdAction = 1;
			bool executed;
			Assert.True(maker.ChangeStatusByAction(idObject, notify, out executed).NoErrors);
			Assert.True(executed);
			// With SelectIdObject set, only the actions leaving the object's new status are
			// listed, two here; after Reset(true) the same GetAll is expected to return four.
			INorvovanActionSelector actions = client.CreateNorvovanActionSelector();
			actions.SelectIdObject = idObject;
			Assert.True(actions.GetAll().NoErrors);
			Assert.Equal(new[] { "Approva", "Respingi" }, new[] { actions.GetItem(0).ActionName, actions.GetItem(1).ActionName });
			actions.Reset(true);
			Assert.True(actions.GetAll().NoErrors);
			Assert.Equal(4, actions.ItemCount);
			Assert.True(maker.SendNotify(idObject).NoErrors);

			// Deleting the second object also drops its link to the target, so nothing links to
			// the target any more and its deletion with a link check reports deleted.
			Assert.True(maker.DeleteObject(idObject).NoErrors);
			bool deleted;
			Assert.True(maker.DeleteObjectWithLinkCheck(target, false, false, out deleted).NoErrors);
			Assert.True(deleted);
		}

		[Fact]
		public void UploadFiles_StoresTheFilesThatDownloadReturns()
		{
			INorvovanObjectMaker maker = client.CreateNorvovanObjectMaker();
			int idObject = NewObject(maker);
			// 300000 and 300 bytes give the 300300 totals below, and CurrentBytes ends at 300
			// because the smaller file is the last one added.
			string first = TempFile(300000), second = TempFile(300);
			foreach (string path in new[] { first, second })
			{
				INorvovanUploadItem item = client.CreateNorvovanUploadItem();
				item.FilePath = path;
				item.FileName = "fattura " + Path.GetFileName(path);
				item.FileDescr = "Fattura";
				Assert.True(maker.AddUploadItem(item).NoErrors);
			}
			// The progress handler keeps the highest byte count seen, which must reach the full
			// 300300 by the last event.
			int mostUploaded = 0;
			((NorvovanObjectMaker)maker).UploadProgressEvent += (INorvovanUploadInfo progress, ref bool abortCurrent, ref bool abortAll) =>
				mostUploaded = Math.Max(mostUploaded, progress.TotalBytesUploaded);

			INorvovanUploadInfo info;
			Assert.True(maker.UploadFiles(idObject, out info).NoErrors);
			Assert.Equal(2, info.TotalFilesUploaded);
			Assert.Equal(300300, info.TotalBytes);
			Assert.Equal(300300, info.TotalBytesUploaded);
			Assert.Equal(100, info.TotalUploadProgress);
			Assert.Equal(300, info.CurrentBytes);
			Assert.Equal(300300, mostUploaded);

			INorvovanObject norvovanObject = client.CreateNorvovanObject();
			Assert.True(norvovanObject.GetObjectDocuments(idObject).NoErrors);
			INorvovanDocument document = norvovanObject.DocumentList.GetItem(0);
			Assert.Equal("fattura " + Path.GetFileName(first), document.FileName);
			Assert.Equal(300000, document.FileSize);
			string copy = first + ".copy";
			Assert.True(client.DownloadFile(TestServer.Url + "/NorvoVan_Catalog/0/" + idObject + "/" + document.IdDoc + "/" + document.FileName, copy).NoErrors);
			Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(copy));

			// Deleting one of the two documents leaves one in the object's list.
			Assert.True(maker.DeleteDoc(idObject, document.IdDoc).NoErrors);
			Assert.True(norvovanObject.GetObjectDocuments(idObject).NoErrors);
			Assert.Equal(1, norvovanObject.DocumentList.ItemCount);
		}

		[Fact]
		public void StartUpload_AddsAVersionAndRaisesItsEvents()
		{
			INorvovanObjectMaker maker = client.CreateNorvovanObjectMaker();
			int idObject = NewObject(maker);
			INorvovanUploadItem item = client.CreateNorvovanUploadItem();
			item.FilePath = TempFile(1000);
			INorvovanUploadInfo info;
			Assert.True(maker.AddUploadItem(item).NoErrors);
			Assert.True(maker.UploadFiles(idObject, out info).NoErrors);

			maker.ClearUploadList();
			// The first upload filled in item.IdDoc, which the new version below is attached to.
			int idDoc = item.IdDoc;
			item = client.CreateNorvovanUploadItem();
			item.FilePath = TempFile(2000);
			item.UploadType = EnumNorvovanUploadType.NewVersion;
			item.IdDoc = idDoc;
			// Option_SetAsCurrentVersion makes the new version the current one, so the plain
			// document read below returns its 2000-byte file and Version 2.
			item.IdVersion = 1;
			item.Version = 2;
			item.Option_SetAsCurrentVersion = true;
			Assert.True(maker.AddUploadItem(item).NoErrors);
			var completed = new ManualResetEvent(false);
			int progressEvents = 0;
			INorvovanUploadInfo completedInfo = null;
			var events = (NorvovanObjectMaker)maker;
			events.UploadProgressEvent += (INorvovanUploadInfo progress, ref bool abortCurrent, ref bool abortAll) => progressEvents++;
			events.UploadCompletedEvent += done => { completedInfo = done; completed.Set(); };

			// The completion event is awaited for up to 30 seconds before its info is read, and
			// progress must have fired at least once by then.
			Assert.True(maker.StartUpload(idObject).NoErrors);
			Assert.True(completed.WaitOne(30000));
			Assert.True(completedInfo.UploadResult.NoErrors);
			Assert.Equal(1, completedInfo.TotalFilesUploaded);
			Assert.True(progressEvents > 0);

			INorvovanObject norvovanObject = client.CreateNorvovanObject();
			// With true every version is listed, two here; without it only current versions come
			// back, one per document.
			Assert.True(norvovanObject.GetObjectDocuments(idObject, true).NoErrors);
			Assert.Equal(2, norvovanObject.DocumentList.ItemCount);
			Assert.True(norvovanObject.GetObjectDocuments(idObject).NoErrors);
			Assert.Equal(2000, norvovanObject.DocumentList.GetItem(0).FileSize);
			Assert.Equal(2, norvovanObject.DocumentList.GetItem(0).Version);
		}

		/// <summary>
		/// Reads only the first page of subjects whose comma-enclosed group list contains the
		/// group, for example ",10,11," matches group 10 while ",110," does not, because the commas
		/// are part of the LIKE pattern.
		/// </summary>
		private static int[] Members(INorvovanClient admin, int idGroup)
		{
			INorvovanSubjectSelector selector = admin.CreateNorvovanSubjectSelector();
			selector.SearchExpression = "[IdGroups] LIKE N'%," + idGroup + ",%'";
			Assert.True(selector.GetPage(1).NoErrors);
			return Enumerable.Range(0, selector.ItemCount).Select(i => selector.GetItem(i).IdSubject).ToArray();
		}

		[Fact]
		public void SubjectMaker_ManagesUsersAndGroups()
		{
			TestClient admin = TestServer.LoggedIn("admin", "Admin.2026");
			INorvovanSubjectMaker user = admin.CreateNorvovanSubjectMaker();
			user.Subject = "luca";
			user.FlagSubject = EnumNorvovanFlagSubject.User;
			user.FullName = "Luca Verdi";
			Assert.True(user.CreateSubject().NoErrors);
			INorvovanSubjectMaker group = admin.CreateNorvovanSubjectMaker();
			group.Subject = "vendite";
			group.FlagSubject = EnumNorvovanFlagSubject.Group;
			Assert.True(group.CreateSubject().NoErrors);

			user.Email = "luca.verdi@norvovan.local";
			Assert.True(user.UpdateSubject().NoErrors);
			INorvovanSubjectMaker loaded = admin.CreateNorvovanSubjectMaker();
			Assert.True(loaded.GetSubject(0, "luca").NoErrors);
			Assert.Equal(user.IdSubject, loaded.IdSubject);
			Assert.Equal("luca.verdi@norvovan.local", loaded.Email);
			// A lookup by id 0 and an empty name is expected to report an error, unlike the
			// lookups of deleted subjects below, which succeed and load IdSubject 0.
			Assert.True(admin.CreateNorvovanSubjectMaker().GetSubject(0, "").HasErrors);

			// The user joins the new group by name and group 10 by id, and group 10 already holds
			// subject 2.
			Assert.True(group.AddMember(0, "luca").NoErrors);
			Assert.True(user.InsertInto(10).NoErrors);
			Assert.Equal(new[] { user.IdSubject }, Members(admin, group.IdSubject));
			Assert.Equal(new[] { user.IdSubject, 2 }, Members(admin, 10));

			Assert.True(group.RemoveMember(user.IdSubject).NoErrors);
			// Group 10 is removed by its subject name here, as the check below that only subject 2
			// stays in group 10 shows.
			Assert.True(user.RemoveFrom(0, "acquisti").NoErrors);
			Assert.Empty(Members(admin, group.IdSubject));
			Assert.Equal(new[] { 2 }, Members(admin, 10));

			Assert.True(admin.CreateNorvovanSubjectMaker().DeleteSubject(0, "vendite").NoErrors);
			Assert.True(admin.CreateNorvovanSubjectMaker().DeleteSubject(user.IdSubject).NoErrors);
			loaded = admin.CreateNorvovanSubjectMaker();
			Assert.True(loaded.GetSubject(group.IdSubject, "").NoErrors);
			Assert.Equal(0, loaded.IdSubject);
			Assert.True(loaded.GetSubject(0, "luca").NoErrors);
			Assert.Equal(0, loaded.IdSubject);
		}

		[Fact]
		public void SubjectMaker_PasswordsSetByResetAndChangeOpenTheNextLogin()
		{
			TestClient admin = TestServer.LoggedIn("admin", "Admin.2026");
			INorvovanSubjectMaker user = admin.CreateNorvovanSubjectMaker();
			user.Subject = "giulia";
			user.FlagSubject = EnumNorvovanFlagSubject.User;
			Assert.True(user.CreateSubject().NoErrors);

			// A reset naming a subject that does not exist fails with Error_DataNotFound; the
			// first argument is the administrator's current password.
			Assert.Equal((int)EnumNorvovanReturnCode.Error_DataNotFound,
				admin.CreateNorvovanSubjectMaker().ResetPassword("Admin.2026", 0, "nessuno", "Primo.1").GetError(0).Number);
			Assert.True(admin.CreateNorvovanSubjectMaker().ResetPassword("Admin.2026", user.IdSubject, "", "Primo.1").NoErrors);
			// Each new password is checked by a fresh login: the reset password opens the first,
			// the changed password the second, which must resolve to the same subject.
			TestClient giulia = TestServer.LoggedIn("giulia", "Primo.1");
			Assert.True(giulia.CreateNorvovanSubjectMaker().ChangePassword("Primo.1", "Secondo.2").NoErrors);
			Assert.Equal(user.IdSubject, TestServer.LoggedIn("giulia", "Secondo.2").GetCurrentIdSubject());

			Assert.True(admin.CreateNorvovanSubjectMaker().DeleteSubject(user.IdSubject).NoErrors);
		}

		[Fact]
		public void BrowserQueryString_GetUrlPutsFieldsSearchAndFragmentInOrder()
		{
			// Fields keep the order they were set in and are escaped as URI data, for example
			// "R&D=1 #2" becomes R%26D%3D1%20%232, then the search object follows as search= and
			// the fragment comes last.
			INorvovanBrowserQueryString query = client.CreateNorvovanBrowserQueryString();
			query.SetField("IdObject", "12");
			query.SetField("Mode", "view");
			query.SetField("Title", "R&D=1 #2");
			query.SearchFilterParameters.SelectIdFilter = 3;
			query.SearchFilterParameters.SetValueRange("Anno", "2024", "2026");
			query.SearchFilterParameters.SetValue("Reparto", "R&D #2");
			query.Fragment = "#documenti";

			string url = query.GetUrl("/norvovan/system/Object_View.asp");
			// The braces around the search object stay unescaped while its contents are escaped,
			// so its parts are checked with Contains and only the braces at its ends have fixed
			// places.
			Assert.StartsWith(TestServer.Url + "/norvovan/system/Object_View.asp?IdObject=12&Mode=view&Title=R%26D%3D1%20%232&search={", url);
			Assert.Contains(Uri.EscapeDataString("IdFilter:3"), url);
			Assert.Contains(Uri.EscapeDataString("\"Anno\":{range:[\"2024\",\"2026\"]}"), url);
			Assert.Contains("%22Reparto%22%3A%22R%26D%20%232%22", url);
			Assert.EndsWith("}#documenti", url);
		}
	}
}
