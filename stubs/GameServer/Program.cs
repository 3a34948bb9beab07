// Part of the stand-in of the game server: the console program.
//   dotnet run --project stubs/GameServer -- --port N [--data DIR] [--maintenance|--upgrade]
using System;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 0;
			string folder = null, error = null;
			for (int i = 0; i < args.Length; i++) {
				switch (args[i]) {
					case "--port": port = int.Parse(args[++i]); break;
					case "--data": folder = args[++i]; break;
					case "--maintenance": error = "maintenance"; break;
					case "--upgrade": error = "upgrade"; break;
				}
			}
			var server = new Server(folder) { sessionError = error };
			server.Start(port);
			Console.WriteLine("game server stand-in listening on " + server.url);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
