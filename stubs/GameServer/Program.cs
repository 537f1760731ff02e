// Starts the stand-in for the game's web server (see Server.cs) from the command line:
//   dotnet run --project stubs/GameServer -- PORT [--data FILE.json] [--sheets FOLDER]
//     [--reply maintenance|timeout|empty]
// and serves until Enter is pressed or the input ends. --reply answers every index.php post with that
// error reply (Server.ForcedReply; "empty" is an empty body).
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
			string reply = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					data = args[++i];
				else if (args[i] == "--sheets" && i + 1 < args.Length)
					sheets = args[++i];
				else if (args[i] == "--reply" && i + 1 < args.Length)
					reply = args[++i] == "empty" ? "" : args[i];
				else if (!int.TryParse(args[i], out port))
				{
					Console.Error.WriteLine("usage: GameServer PORT [--data FILE.json] [--sheets FOLDER] [--reply maintenance|timeout|empty]");
					return 1;
				}
			}

			using (Server server = Server.Start(port, data, sheets))
			{
				server.ForcedReply = reply;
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
