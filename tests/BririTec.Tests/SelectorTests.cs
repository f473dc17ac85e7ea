/*
 * Integration tests that run each selector against the in-process server through one client logged
 * in when the class loads. A typical test calls GetAll, sets filter or paging properties, and then
 * calls GetPage. It checks the loaded items by position, id or name, then reads the same rows back
 * through GetAdoRecordset. Column reads one field from each row of a recordset, and ItemIds
 * collects the subject ids of the loaded items. The last test sends a hand-built request and reads
 * the counts from the raw reply.
 */
using System.Collections.Generic;
using ADODB;
using BririTec.COM;
using BririTec.Core;
using BririTec.NET;
using Xunit;

namespace BririTec.Tests
{
	public class SelectorTests
	{
		/// <summary>
		/// If the login assertion fails here, the type initializer throws, and every test in the
		/// class fails.
		/// </summary>
		private static readonly TestClient client = TestServer.LoggedIn();

		/// <summary>One column of a recordset, read back row by row.</summary>
		private static List<object> Column(Recordset recordset, string name)
		{
			var values = new List<object>();
			// Starting with MoveFirst reads every row whatever the cursor position, and the loop
			// leaves the recordset at EOF.
			for (recordset.MoveFirst(); !recordset.EOF; recordset.MoveNext())
			{
				values.Add(recordset.Fields[name].Value);
			}
			return values;
		}

		[Fact]
		public void ActionSelector_FiltersByWorkflowAndStatus()
		{
			INorvovanActionSelector selector = client.CreateNorvovanActionSelector();
			Assert.True(selector.GetAll().NoErrors);
			Assert.Equal(4, selector.ItemCount);

			// Both filters apply together: only actions of workflow 1 that leave status 2, and
			// both of them fit on page 1.
			selector.SelectIdWorkflow = 1;
			selector.SelectIdStatusFrom = 2;
			Assert.True(selector.GetPage(1).NoErrors);
			Assert.Equal(new[] { "Approva", "Respingi" }, new[] { selector.GetItem(0).ActionName, selector.GetItem(1).ActionName });
			// The lowercase name still finds "Approva", so the name lookup ignores case.
			Assert.Equal("Approvato", selector.GetItemByName("approva").StatusNameTo);
			Assert.Equal(3, selector.GetItemById(3).IdAction);

			Recordset recordset;
			Assert.True(((NorvovanActionSelector)selector).GetAdoRecordset(out recordset).NoErrors);
			// The recordset holds the same two filtered rows as the item list.
			Assert.Equal(new object[] { "In revisione", "In revisione" }, Column(recordset, "StatusNameFrom"));
		}

		[Fact]
		public void AttributeSelector_OfAClassStartsWithTheTitle()
		{
			INorvovanAttributeSelector selector = client.CreateNorvovanAttributeSelector();
			Assert.True(selector.GetAll().NoErrors);
			Assert.Equal(5, selector.ItemCount);

			selector.SelectIdClass = 1;
			// The search expression is added on top of the class filter.
			selector.SearchExpression = "[DataType]<>7";
			Assert.True(selector.GetPage(1).NoErrors);
			// Title, with id 0, comes first, and the other attributes follow in an order that is
			// not by id (ids 2, 3, 1).
			Assert.Equal(new[] { "Title", "Data", "Importo", "Numero" },
				new[] { selector.GetItem(0).AttrName, selector.GetItem(1).AttrName, selector.GetItem(2).AttrName, selector.GetItem(3).AttrName });
			Assert.Equal(EnumNorvovanDataType.DecimalType, selector.GetItemByName("Importo").DataType);
			// Lookup by the dynamic column name also works, not only by attribute name or id.
			Assert.Equal("Numero", selector.GetItemByColumnName("varchar_1").AttrName);
			Assert.Equal("float_3", selector.GetItemById(3).ColumnName);

			Recordset recordset;
			Assert.True(selector.GetAdoRecordset(out recordset).NoErrors);
			Assert.Equal(new object[] { 0, 2, 3, 1 }, Column(recordset, "IdAttr"));
		}

		[Fact]
		public void ClassSelector_ReturnsEnabledClassesWithTheirWorkflow()
		{
			INorvovanClassSelector selector = client.CreateNorvovanClassSelector();
			Assert.True(selector.GetAll().NoErrors);
			Assert.Equal(2, selector.RecordCount);

			selector.SearchExpression = "[ClassName]=N'Fattura'";
			Assert.True(selector.GetPage(1).NoErrors);
			Assert.Equal(1, selector.ItemCount);
			Assert.Equal("Approvazione", selector.GetItem(0).WorkflowName);

			Recordset recordset;
			Assert.True(selector.GetAdoRecordset(out recordset).NoErrors);
			Assert.Equal(new object[] { "Fattura" }, Column(recordset, "ClassName"));
		}

		[Fact]
		public void EnumSelector_ReturnsTheValuesOfAnAttributeByName()
		{
			INorvovanEnumSelector selector = client.CreateNorvovanEnumSelector();
			selector.SelectAttrName = "Tipo";
			Assert.True(selector.GetAll().NoErrors);
			Assert.Equal(new[] { "Ordinaria", "Riservata", "Urgente" },
				new[] { selector.GetItem(0).AttrValue, selector.GetItem(1).AttrValue, selector.GetItem(2).AttrValue });

			// With three values and a page size of 2 there are two pages, and page 2 holds only
			// the third value.
			selector.PageSize = 2;
			Assert.True(selector.GetPage(2).NoErrors);
			Assert.Equal(2, selector.PageCount);
			Assert.Equal("Urgente", selector.GetItem(0).AttrValue);

			Recordset recordset;
			Assert.True(selector.GetAdoRecordset(out recordset).NoErrors);
			// The recordset covers only the loaded page, so it has one row.
			Assert.Equal(new object[] { 2 }, Column(recordset, "IdAttrValue"));
		}

		[Fact]
		public void StatusSelector_FiltersByWorkflow()
		{
			INorvovanStatusSelector selector = client.CreateNorvovanStatusSelector();
			Assert.True(selector.GetAll().NoErrors);
			Assert.Equal(5, selector.ItemCount);

			selector.SelectIdWorkflow = 2;
			Assert.True(selector.GetPage(1).NoErrors);
			Assert.Equal(new[] { "Archiviato", "Scartato" }, new[] { selector.GetItem(0).StatusName, selector.GetItem(1).StatusName });

			Recordset recordset;
			Assert.True(selector.GetAdoRecordset(out recordset).NoErrors);
			Assert.Equal(new object[] { 2, 2 }, Column(recordset, "IdWorkflow"));
		}

		[Fact]
		public void SubjectSelector_LeavesOutTheKindsNotSelected()
		{
			INorvovanSubjectSelector selector = client.CreateNorvovanSubjectSelector();
			Assert.True(selector.GetAll().NoErrors);
			// Subject 20 is left out under the default kind flags and appears only once users are
			// off and roles are on.
			Assert.DoesNotContain(20, ItemIds(selector));

			selector.SelectUser = false;
			selector.SelectRole = true;
			Assert.True(selector.GetPage(1).NoErrors);
			// The selected ids come back in ascending order.
			Assert.Equal(new[] { 10, 11, 20 }, ItemIds(selector));

			Recordset recordset;
			Assert.True(selector.GetAdoRecordset(out recordset).NoErrors);
			Assert.Equal(new object[] { "acquisti", "amministrazione", "revisori" }, Column(recordset, "Subject"));
		}

		private static int[] ItemIds(INorvovanSubjectSelector selector)
		{
			var ids = new int[selector.ItemCount];
			for (int i = 0; i < ids.Length; i++)
			{
				ids[i] = selector.GetItem(i).IdSubject;
			}
			return ids;
		}

		[Fact]
		public void WorkflowSelector_FiltersAndOrdersAsAsked()
		{
			INorvovanWorkflowSelector selector = client.CreateNorvovanWorkflowSelector();
			Assert.True(selector.GetAll().NoErrors);
			Assert.Equal("Approvazione", selector.GetItem(0).WorkflowName);

			// Two parenthesised conditions are joined with AND, and the descending name order puts
			// "Archiviazione" before "Approvazione".
			selector.SearchExpression = "([IdStatusStart] >= 1) AND (WorkflowDescr <> N'Nessuno')";
			selector.OrderBy = "[WorkflowName] DESC";
			Assert.True(selector.GetPage(1).NoErrors);
			Assert.Equal(4, selector.GetItem(0).IdStatusStart);

			Recordset recordset;
			Assert.True(selector.GetAdoRecordset(out recordset).NoErrors);
			Assert.Equal(new object[] { "Archiviazione", "Approvazione" }, Column(recordset, "WorkflowName"));
		}

		[Fact]
		public void RawRequest_ReadsTheItemsOfTheReply()
		{
			INorvovanRequest request = client.CreateNorvovanRequest();
			request.SetParameter("SearchExpression", "[IdWorkflow]=1");
			request.SetParameter("PageSize", "1");
			INorvovanResponse response;

			// The request is posted straight to an endpoint URL and passed by ref. Three statuses
			// match, and with a page size of 1 that gives three pages.
			Assert.True(client.ParseResponse(TestServer.Url + "/norvovan/system/webservices/Statuses_Items.asp", ref request, out response).NoErrors);
			int recordCount, pageCount;
			((NorvovanResponse)response).GetSoapItem("RecordCount", out recordCount, 0);
			((NorvovanResponse)response).GetSoapItem("PageCount", out pageCount, 0);
			Assert.Equal(3, recordCount);
			Assert.Equal(3, pageCount);
			Assert.Equal(0, response.FaultCode);
		}
	}
}
