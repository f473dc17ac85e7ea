// Starts the Norvovan server stand-in (see NorvovanServer.cs) on http://127.0.0.1:<port>/.
using System;
using System.Threading;

namespace NorvovanServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: NorvovanServer.exe <port>");
				return 2;
			}
			var server = new NorvovanServer();
			server.Start(port);
			Console.WriteLine("Norvovan server stand-in listening on " + server.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
