// BririTec example: logs in to a Norvovan server, lists its classes and logs out.
// Usage: BririTec.Example.exe <server url> <user> <password>
using System;
using BririTec.COM;
using BririTec.NET;

namespace BririTec.Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: BririTec.Example.exe <server url> <user> <password>");
				return 2;
			}

			INorvovanClient client;
			// GetNorvovanClient reports success or failure through the returned result and hands
			// the client back through the out parameter; any error ends the run with exit code 1,
			// apart from the usage case above, which gives 2.
			INorvovanResult result = new NorvovanContext().GetNorvovanClient(args[0], out client);
			if (result.HasErrors)
			{
				Console.WriteLine(result.ToString(true));
				return 1;
			}

			int idSubject;
			result = client.Login(args[1], args[2], out idSubject);
			if (result.HasErrors)
			{
				Console.WriteLine(result.ToString(true));
				return 1;
			}
			Console.WriteLine("Logged in as subject " + idSubject);

			INorvovanClassSelector classes = client.CreateNorvovanClassSelector();
			// The rows are printed before the result is checked, so whatever ItemCount holds is
			// listed even when GetAll reported errors; those errors are then printed and the run
			// still goes on to Logout.
			result = classes.GetAll();
			for (int i = 0; i < classes.ItemCount; i++)
			{
				INorvovanClass item = classes.GetItem(i);
				Console.WriteLine("{0}\t{1}\t{2}", item.IdClass, item.ClassName, item.WorkflowName);
			}
			if (result.HasErrors)
			{
				Console.WriteLine(result.ToString(true));
			}

			result = client.Logout();
			Console.WriteLine(result.HasErrors ? result.ToString(true) : "Logged out");
			// The exit code depends only on the logout result, so a GetAll error alone still gives
			// 0.
			return result.HasErrors ? 1 : 0;
		}
	}
}
