/*
 * Unit tests that drive the library's parsers, helpers and editors directly with fixed inputs and
 * check the exact strings, lists and flags they produce. Most tests need no session: they pass the
 * shared client's context into the objects under test and never call the server. The
 * filter-response test reads its reply from a local listener that answers once. The timeout test
 * logs in a fresh client and makes one real selector call. The attribute-value test changes the
 * thread culture and restores it before it checks anything else.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Xml;
using BririTec.COM;
using BririTec.Core;
using BririTec.NET;
using Helpers;
using Xunit;

namespace BririTec.Tests
{
	public class RuleTests
	{
		/// <summary>
		/// Built without logging in, so it only supplies a context and a client for the
		/// constructors and parsers that take them.
		/// </summary>
		private static readonly TestClient client = new TestClient(new NorvovanContext());

		[Fact]
		public void ParseFilterResponse_ReadsErrorOnlyFirstAndKeepsColonsInValues()
		{
			var response = new NorvovanResponse();
			// The reply is split on '|'. Only the first ERROR token fills FaultCode and
			// FaultString from "0;fine". The later "ERROR:7" is reachable only by token name. The
			// empty segment from "||" causes no error. The last bare token, "def", becomes
			// IcFilterResult.
			NorvovanResult result = response.ParseFilterResponse(client.Context, TestServer.Answering("ERROR:0;fine|VALUE:0A|LOGINIPADDR:1:2||ERROR:7|abc|def"));

			Assert.True(result.NoErrors);
			Assert.Equal(0, response.FaultCode);
			Assert.Equal("fine", response.FaultString);
			Assert.Equal("0A", response.IcFilterValue);
			// Only the first colon separates the name from the value, so "LOGINIPADDR:1:2" keeps
			// "1:2".
			Assert.Equal("1:2", response.GetIcFilterTokenValue("LOGINIPADDR", ""));
			Assert.Equal("7", response.GetIcFilterTokenValue("ERROR", ""));
			Assert.Equal("def", response.IcFilterResult);
			// A token that never appeared returns the default the caller passes.
			Assert.Equal("none", response.GetIcFilterTokenValue("SLOT", "none"));
		}

		[Fact]
		public void Utility_HashesAndEncodesUserNames()
		{
			// The digest is expected as 40 uppercase hex digits with no separators.
			Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", NorvovanUtility.HashingSha1("abc"));
			Assert.Equal(@"\u004d\u00e8", NorvovanUtility.EncodeUCN("Mè"));
			Assert.Equal("Mè", NorvovanUtility.DecodeUNC(@"\u004d\u00e8"));
			// Text without escapes passes through unchanged.
			Assert.Equal("plain", NorvovanUtility.DecodeUNC("plain"));
			string key = "Chiave di 24 caratteri.";
			// Decrypting with the same key must give back the exact plain text.
			Assert.Equal("Fattura 12", NorvovanUtility.Decrypt(NorvovanUtility.Encrypt("Fattura 12", key), key));
		}

		[Fact]
		public void UrlCombine_KeepsOnlyThePathOfTheRelativeUrl()
		{
			string url;
			// Only the path of the relative URL ("page.asp") is used. Its own query "?x=1" is
			// dropped, and the third argument supplies the query.
			Assert.Equal("http://srv/base/page.asp?a=b", HttpHelper.UrlCombine("http://srv/base/", "page.asp?x=1", "?a=b", out url).ToString());
			// An absolute second URL still contributes only its path, so its host is discarded. An
			// empty query still leaves a trailing "?".
			Assert.Equal("http://srv/p.asp?", HttpHelper.UrlCombine("http://srv", "http://other/p.asp", "", out url).ToString());
			// A null relative URL yields null instead of a Uri.
			Assert.Null(HttpHelper.UrlCombine("http://srv", null, "", out url));
		}

		[Fact]
		public void TSqlParser_FilesEachTokenUnderItsKind()
		{
			// A bracketed name, an N-prefixed string literal and a block comment each land in
			// their own list, with their delimiters kept.
			TSqlParserResult result = TSqlParser.Parse("[Subject] = N'mario' /* utente */");

			Assert.Equal(TSqlParserResult.EnumReturnCode.Ok, result.ReturnCode);
			Assert.Equal(new[] { "[Subject]" }, result.Names);
			Assert.Equal(new[] { "N'mario'" }, result.StringLiterals);
			Assert.Equal(new[] { "/* utente */" }, result.BlockComments);
		}

		[Fact]
		public void XmlHelper_GenericReadFallsBackOnMissingOrInvalidValues()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<row n='12' bad='zz' d='2024-05-01 10:00:00' s='x'/>");
			XmlNode row = doc.DocumentElement;

			// The attribute text is converted to the type argument. If the text fails to parse
			// ("zz") or the attribute is missing, the caller's default comes back instead of an
			// exception.
			Assert.Equal(12, row.TryGetAttributeValue<Int32>("n", 0));
			Assert.Equal(5, row.TryGetAttributeValue<Int32>("bad", 5));
			// The same method also works called statically, not only as an extension.
			Assert.Equal("x", XmlHelper.TryGetAttributeValue<String>(row, "s", ""));
			Assert.Null(row.TryGetAttributeValue<String>("missing", null));
			Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), row.TryGetAttributeValue<DateTime>("d", DateTime.MinValue));
		}

		[Fact]
		public void MultivalueEditor_LaterEditOfAKeyWinsClearKeepsOnlyAddsAndResetDropsAll()
		{
			// The factory returns the interface, so the cast is needed to reach
			// GetUpdateInfoString and FlagClear.
			var editor = (NorvovanMultivalueEditor)client.CreateNorvovanMultivalueEditor();
			editor.AddValue(4);
			editor.AddValue(7);
			editor.RemoveValue(9);
			editor.RemoveValue(4);
			// Adds come before '|' and removes after it, comma-separated. Value 4 was added and
			// then removed, so the later edit wins: it leaves the add list and follows 9 in the
			// remove list.
			Assert.Equal("7|9,4", editor.GetUpdateInfoString());

			// Replacing all values discards the earlier edits and sets FlagClear. The duplicate 5s
			// collapse to one, and no '|' part is written.
			editor.ReplaceAllWithValues(new[] { 5, 5 });
			Assert.Equal("5", editor.GetUpdateInfoString());
			Assert.True(editor.FlagClear);

			editor.AddValue(6);
			editor.RemoveValue(8);
			editor.ResetUpdateInfo();
			// After a reset both lists are empty, and each is written as 0.
			Assert.Equal("0|0", editor.GetUpdateInfoString());
		}

		[Fact]
		public void LinkAndRecipientEditors_TakeTheListsOfAnObject()
		{
			var recipients = new NorvovanRecipientList(client.Context, client);
			// Items are added straight to itemList, so no server fetch is needed.
			recipients.itemList.Add(new NorvovanRecipient(client.Context, client) { IdSubject = 2 });
			recipients.itemList.Add(new NorvovanRecipient(client.Context, client) { IdSubject = 3 });
			var recipientEditor = new NorvovanRecipientEditor();
			// Each recipient's IdSubject becomes one <V> element, in list order.
			recipientEditor.AddValues(recipients);
			string all, add, remove;
			recipientEditor.GetUpdateInfoStrings(out all, out add, out remove);
			Assert.Equal("<Vs><V>2</V><V>3</V></Vs>", add);

			var links = new NorvovanLinkList(client.Context, client);
			links.itemList.Add(new NorvovanLink(client.Context, client) { IdObjectTo = 8 });
			var linkEditor = new NorvovanLinkEditor();
			// For links the id comes from IdObjectTo and goes into an o attribute of the remove
			// XML.
			linkEditor.RemoveValues(links);
			linkEditor.GetUpdateInfoStrings(out all, out add, out remove);
			Assert.Contains("o=\"8\"", remove);
		}

		[Fact]
		public void Request_RepeatedParameterReplacesTheOldOne()
		{
			var request = new NorvovanRequest(client.Context, client);
			request.SetParameter("IdObject", "1");
			request.SetParameter("IdObject", "2");
			request.SetEnumParameter("SubjectsEnum", "<Vs><V>1</V></Vs>");
			request.SetEnumParameter("SubjectsEnum", "<Vs><V>2</V></Vs>");

			// A second SetParameter with the same name replaces the element instead of adding
			// another. SetEnumParameter does the same and inserts its argument as inner XML rather
			// than as escaped text.
			Assert.Equal(1, request.XmlDoc.SelectNodes("//Request/IdObject").Count);
			Assert.Equal("2", request.XmlDoc.SelectSingleNode("//Request/IdObject").InnerText);
			Assert.Equal("<Vs><V>2</V></Vs>", request.XmlDoc.SelectSingleNode("//Request/SubjectsEnum").InnerXml);
		}

		[Fact]
		public void DataFormat_CloneKeepsTheColumnVisibilityAndResetClearsIt()
		{
			var format = new NorvovanDataFormat();
			format.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn = true;
			format.Recordset_Document_ColumnVisibility_ShowColumn = true;

			var clone = (NorvovanDataFormat)format.Clone();
			Assert.True(clone.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn);
			Assert.True(clone.Recordset_Document_ColumnVisibility_ShowColumn);

			// Copying from a null source resets the target's flags to false.
			format.Copy(null, clone);
			Assert.False(clone.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn);
			Assert.False(clone.Recordset_Document_ColumnVisibility_ShowColumn);
		}

		[Fact]
		public void Proxy_CustomCredentialsReachTheRequest()
		{
			var context = new NorvovanContext();
			Assert.True(context.Proxy.SetCustomProxy("proxy.norvovan.local", 3128).NoErrors);
			Assert.True(context.Proxy.SetCustomProxyCredential("mario", "segreta", "NORVOVAN").NoErrors);
			// The proxy type is switched only after the host and credentials are stored.
			context.Proxy.ProxyType = EnumNorvovanProxyType.CustomProxy;

			var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1/");
			Assert.True(context.proxy.SetRequestProxy(request).NoErrors);
			// Credentials are looked up for the request URI under the Basic scheme, and the user
			// and domain must come back as they were set.
			NetworkCredential credential = request.Proxy.Credentials.GetCredential(request.RequestUri, "Basic");
			Assert.Equal("mario", credential.UserName);
			Assert.Equal("NORVOVAN", credential.Domain);
		}

		[Fact]
		public void NoTimeoutLimit_LetsRequestsThrough()
		{
			TestClient loggedIn = TestServer.LoggedIn();
			// Timeout.Infinite is -1, so -1 must read back unchanged, and a real server call must
			// still succeed with no limit.
			loggedIn.Limit_HttpRequest_Timeout_Millisecs = -1;

			Assert.Equal(Timeout.Infinite, loggedIn.Limit_HttpRequest_Timeout_Millisecs);
			Assert.True(loggedIn.CreateNorvovanStatusSelector().GetAll().NoErrors);
		}

		[Fact]
		public void View_PlacesSubColumnsRightAfterTheirParent()
		{
			var doc = new XmlDocument();
			// Column 9 holds a nested Col with Show='0', and KEvents carries IdAttr -1.
			doc.LoadXml("<XmlViewConfig><View>" +
				"<Col IdAttr='5' ColumnName='int_5' AttrName='Anno' Label='Anno'/>" +
				"<Col IdAttr='9' ColumnName='object_9' AttrName='Allegati' DataType='20'>" +
				"<Col IdAttr='3' ColumnName='varchar_3' AttrName='Codice' Show='0'/></Col>" +
				"<Col IdAttr='-1' ColumnName='KEvents' AttrName='eventText' DataType='6'/>" +
				"</View></XmlViewConfig>");
			var view = new NorvovanView(client.Context, client);

			// Parsing flattens the tree: the nested column is placed right after its parent,
			// giving four items in the order 5, 9, the sub-column, KEvents.
			Assert.True(view.parseXml(7, doc.DocumentElement).NoErrors);
			Assert.Equal(4, view.ItemCount);
			// A flattened sub-column is named as its parent's column name, a dot and its own name.
			// SubColumnName keeps only the bare name.
			Assert.Equal("object_9.varchar_3", view.GetItem(2).ColumnName);
			// The flat list and the parent's SubView hold the same object, not a copy.
			Assert.Same(view.GetItem(2), view.GetItemById(9).SubView.GetItem(0));
			Assert.Equal("varchar_3", view.GetItem(2).SubColumnName);
			Assert.False(view.GetItem(2).Show);
			// With no DataType attribute, the type is expected to follow the column-name prefix:
			// int_ gives IntegerType and varchar_ gives ShortTextType.
			Assert.Equal(EnumNorvovanDataType.IntegerType, view.GetItemById(5).DataType);
			Assert.Equal(EnumNorvovanDataType.ShortTextType, view.GetItem(2).DataType);

			string columnName;
			EnumNorvovanDataType dataType;
			Assert.True(client.ParseXmlAttrName("eventText", view, out columnName, out dataType));
			Assert.Equal(EnumNorvovanDataType.LongTextType, dataType);
		}

		[Fact]
		public void AttrValue_TakesTheIdOfADynamicColumn()
		{
			var values = new NorvovanAttrValueList(client.Context, client);
			// The id is taken from the numeric suffix of the column name, so "int_5" is filed
			// under 5. "Title" has no suffix, is filed under 0 and is stored lowercased.
			Assert.True(values.SetAttrValue("int_5", "2026", EnumNorvovanDataType.IntegerType, new NorvovanDataFormat()).NoErrors);
			Assert.True(values.SetAttrValue("Title", "Fattura 12", EnumNorvovanDataType.LongTextType, new NorvovanDataFormat()).NoErrors);

			Assert.Equal(2026, values.GetItemById(5).ToInt32(0, new NorvovanDataFormat()));
			Assert.Equal("title", values.GetItemById(0).ColumnName);
			Assert.Null(values.GetItemById(4));

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Under it-IT the day comes before the month, so a culture-dependent parse would read
			// 13 as a month and fail. The culture is restored in finally so later tests are not
			// affected.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
			try
			{
				Assert.True(values.SetAttrValue("datetime_7", "05/13/2026 10:30:00", EnumNorvovanDataType.DateTimeType, new NorvovanDataFormat()).NoErrors);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(new DateTime(2026, 5, 13, 10, 30, 0), values.GetItemById(7).ToDateTime(new NorvovanDataFormat()));
		}
	}
}
