// This is a stand-in for the game's server: the console entry point.
// `dotnet run --project stubs/server [--port N]` listens on 127.0.0.1 (default port 7777),
// prints the port and runs until killed.
using System;
using System.Threading;

namespace LudoServerStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 7777;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
            }
            var server = new LudoServer(port) { Verbose = true };
            server.Start();
            Console.WriteLine("Ludo server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
