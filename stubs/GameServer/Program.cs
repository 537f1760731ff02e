// Starts the stand-in for the game's web server (see Server.cs) from the command line:
//   dotnet run --project stubs/GameServer -- PORT [--data FILE.json] [--sheets FOLDER]
// and serves until Enter is pressed or the input ends.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5080;
			string data = null;
			string sheets = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					data = args[++i];
				else if (args[i] == "--sheets" && i + 1 < args.Length)
					sheets = args[++i];
				else if (!int.TryParse(args[i], out port))
				{
					Console.Error.WriteLine("usage: GameServer PORT [--data FILE.json] [--sheets FOLDER]");
					return 1;
				}
			}

			using (Server server = Server.Start(port, data, sheets))
			{
				Console.WriteLine("GameServer listening on " + server.Url + (data != null ? " (accounts in " + data + ")" : ""));
				if (Console.ReadLine() == null)
				{
					// No console input (started in the background): serve until stopped.
					Thread.Sleep(Timeout.Infinite);
				}
			}
			return 0;
		}
	}
}
