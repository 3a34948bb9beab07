using System;
using System.IO;
using GameServer;

namespace Play
{
	/// <summary>
	/// The start: dotnet run --project play [--server ws://127.0.0.1:PORT] [--data DIR] [--tables DIR]
	/// [--script FILE] [--maintenance|--upgrade]. Without --server it runs the game server stand-in in
	/// this process on a free 127.0.0.1 port. It boots the game and then runs the typed commands, one a
	/// line, from the script or standard input.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			string server = null, data = Path.Combine(Directory.GetCurrentDirectory(), ".game"), tables = null, script = null, sessionError = null;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--server": server = args[++i]; break;
					case "--data": data = Path.GetFullPath(args[++i]); break;
					case "--tables": tables = Path.GetFullPath(args[++i]); break;
					case "--script": script = args[++i]; break;
					case "--maintenance": sessionError = "maintenance"; break;
					case "--upgrade": sessionError = "upgrade"; break;
					default: Console.Error.WriteLine("unknown argument: " + args[i]); return 2;
				}
			}

			Server local = null;
			if (server == null)
			{
				local = new Server(tables);
				local.sessionError = sessionError;
				local.Start();
				server = local.url;
			}
			Console.WriteLine("play: server " + server + ", data " + data);
			Game.Boot(server, data, tables);

			var commands = new Commands();
			TextReader input = script != null ? File.OpenText(script) : Console.In;
			string line;
			while ((line = input.ReadLine()) != null && commands.Execute(line))
			{
			}

			if (local != null)
				local.Stop();
			return 0;
		}
	}
}
