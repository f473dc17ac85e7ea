/*
 * Login and session tests against the in-process server. Each test builds new contexts, so no test
 * inherits another's cookies. The tests cover: creating a client from a base URL, ticket login,
 * administrator login on behalf of another user, joining a session from a second context,
 * sign-in-service login and logout.
 */
using System;
using BririTec.COM;
using BririTec.NET;
using Xunit;

namespace BririTec.Tests
{
	public class SessionTests
	{
		[Fact]
		public void GetNorvovanClient_DerivesTheCookieNamesFromThePort()
		{
			INorvovanClient client;
			// The URL passed in ends with "/norvovan/", yet NorvovanBaseUrl is expected to be just
			// the server URL.
			Assert.True(new NorvovanContext().GetNorvovanClient(TestServer.Url + "/norvovan/", out client).NoErrors);

			int port = new Uri(TestServer.Url).Port;
			Assert.Equal(TestServer.Url, client.NorvovanBaseUrl);
			// Both cookie names end in "p" plus the port, so clients of servers on different ports
			// get different names.
			Assert.Equal("IcFilterSession0p" + port, ((NorvovanClient)client).IcFilterSessionCookieName);
			Assert.Equal("NorvovanTicketp" + port, ((NorvovanClient)client).LicenseTicketCookieName);

			// A whitespace-only URL returns an error and leaves the out client null.
			INorvovanResult result = new NorvovanContext().GetNorvovanClient(" ", out client);
			Assert.Equal((int)EnumNorvovanReturnCode.Error_UnspecifiedNorvovanBaseUrl, result.GetError(0).Number);
			Assert.Null(client);
		}

		[Fact]
		public void Login_OpensASessionThatCheckCurrentUserSees()
		{
			var client = new TestClient(new NorvovanContext());
			int idSubject;
			// A fresh ticket is fetched before each login.
			Assert.True(client.Login("Mario", "MARIO.2026", client.NewTicket(), out idSubject).NoErrors);

			int currentId;
			string userName;
			Assert.True(client.CheckCurrentUser(out currentId, out userName).NoErrors);
			Assert.Equal(2, idSubject);
			Assert.Equal(2, currentId);
			// The user name comes back lowercased, whatever case was used at login.
			Assert.Equal("mario", userName);
			Assert.Equal(2, client.GetCurrentIdSubject());
			Assert.NotEqual("", client.LicenseTicketCookieValue);
		}

		[Fact]
		public void AdministratorLogin_OpensASessionForTheTargetUser()
		{
			var client = new TestClient(new NorvovanContext());
			int idSubject = 0;
			string userName = "anna";
			// The target user is given by name with id 0. On return, both ref arguments hold the
			// target's id and name.
			Assert.True(client.LoginFor("admin", "Admin.2026", ref idSubject, ref userName).NoErrors);

			Assert.Equal(3, idSubject);
			Assert.Equal("anna", userName);
			Assert.Equal(3, client.GetCurrentIdSubject());
		}

		[Fact]
		public void LoginWithSecurityToken_JoinsAnotherContextToTheSession()
		{
			TestClient first = TestServer.LoggedIn("anna", "Anna.2026");
			INorvovanClient second;
			new NorvovanContext().GetNorvovanClient(TestServer.Url, out second);

			// The first client's session cookie value is the token that lets the second context
			// join the same session.
			Assert.True(second.LoginWithSecurityToken(first.IcFilterSessionCookieValue).NoErrors);
			int idSubject;
			string userName;
			Assert.True(second.CheckCurrentUser(out idSubject, out userName).NoErrors);
			Assert.Equal(3, idSubject);
			Assert.Equal("anna", userName);
		}

		[Fact]
		public void LoginWithTeamSystemID_SignsInThroughTheSignInService()
		{
			INorvovanClient client;
			new NorvovanContext().GetNorvovanClient(TestServer.Url, out client);

			int idSubject;
			Assert.True(client.LoginWithTeamSystemID("mario.rossi@teamsystem", "Mario.2026", out idSubject).NoErrors);
			Assert.Equal(2, idSubject);
			Assert.Equal(2, client.GetCurrentIdSubject());
			// A selector call after the login must succeed, so the session can be used.
			Assert.True(client.CreateNorvovanWorkflowSelector().GetAll().NoErrors);
		}

		[Fact]
		public void Logout_ClearsTheSessionCookie()
		{
			TestClient client = TestServer.LoggedIn();

			Assert.True(client.Logout().NoErrors);
			// Logout empties the session cookie, and the current subject drops back to 0.
			Assert.Equal("", client.IcFilterSessionCookieValue);
			Assert.Equal(0, client.GetCurrentIdSubject());
		}
	}
}
