using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BririTec.COM;
using BririTec.Core;
using BririTec.NET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BririTec.Tests
{
	/// <summary>The server stand-in, started in-process once for the whole run on a free port.</summary>
	internal static class TestServer
	{
		internal static readonly string Url = Start();

		private static string Start()
		{
			var server = new NorvovanServer.NorvovanServer();
			server.Start(FreePort());
			return server.BaseUrl;
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>A request to a listener that answers it once with the text.</summary>
		internal static HttpWebRequest Answering(string text)
		{
			string url = "http://127.0.0.1:" + FreePort() + "/";
			var listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			listener.BeginGetContext(pending =>
			{
				HttpListenerContext context = listener.EndGetContext(pending);
				byte[] body = Encoding.UTF8.GetBytes(text);
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
				listener.Close();
			}, null);
			return (HttpWebRequest)WebRequest.Create(url + "ICFilter/Answer");
		}

		/// <summary>A new context's client, logged in as the user through the code behind the licence check.</summary>
		internal static TestClient LoggedIn(string user = "mario", string password = "Mario.2026")
		{
			var client = new TestClient(new NorvovanContext());
			int idSubject;
			Assert.True(client.Login(user, password, client.NewTicket(), out idSubject).NoErrors);
			return client;
		}
	}

	/// <summary>
	/// A client as NorvovanContext.GetNorvovanClient makes it, with the protected logins that follow
	/// the licence check (ModuleLicenseCheck, which the stand-in refuses, comes before them).
	/// </summary>
	internal class TestClient : NorvovanClient
	{
		internal TestClient(NorvovanContext context) : base(context, new Uri(TestServer.Url), TestServer.Url)
		{
		}

		internal NorvovanContext Context { get { return norvovanContext; } }

		internal string NewTicket()
		{
			var request = new NorvovanRequest(norvovanContext, this);
			NorvovanResponse response;
			Assert.True(ParseResponse(NorvovanBaseUrl + "/ICFilter/Ticket", ref request, out response).NoErrors);
			return response.IcFilterValue;
		}

		internal INorvovanResult Login(string userName, string password, string ticket, out int idSubject)
		{
			return Login(userName, password, "127.0.0.1", ticket, out idSubject, "");
		}

		internal INorvovanResult LoginFor(string adminUserName, string adminPassword, ref int idSubject, ref string userName)
		{
			return Login(adminUserName, adminPassword, "127.0.0.1", NewTicket(), ref idSubject, ref userName, "");
		}
	}
}
