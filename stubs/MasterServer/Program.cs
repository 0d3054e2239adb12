// Stand-in for Unity's master server: runs MasterServerStandIn.Server until Ctrl+C.
// Usage: dotnet run --project stubs/MasterServer [port]   (default port 23466, the game's MasterServer.port)
using System;
using System.Globalization;
using System.Threading;

namespace MasterServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = Server.DefaultPort;
            if (args.Length > 0 && !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: MasterServer [port]");
                return 2;
            }
            using (Server server = new Server())
            using (ManualResetEventSlim quit = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
                server.Start(port);
                Console.WriteLine("MasterServer (stand-in for Unity's master server) on 127.0.0.1:{0} - set MASTER_SERVER_PORT={0} for the game; Ctrl+C stops it.", server.Port);
                quit.Wait();
            }
            return 0;
        }
    }
}
