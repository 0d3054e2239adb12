// Stand-in for the game's account and data server: runs CloudServer.Server until Ctrl+C.
// Usage: dotnet run --project stubs/CloudServer [port] [dataDir]   (default port 8640)
using System;
using System.Globalization;
using System.Threading;

namespace CloudServer
{
    /// <summary>
    /// Parses the optional port (exit code 2 if it is not a number), starts Server and waits until
    /// Ctrl+C sets the quit event.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = Server.DefaultPort;
            if (args.Length > 0 && !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: CloudServer [port] [dataDir]");
                return 2;
            }
            using (Server server = new Server(args.Length > 1 ? args[1] : null))
            using (ManualResetEventSlim quit = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
                server.Start(port);
                Console.WriteLine("CloudServer (stand-in for the game's server) on {0} - set LORSAVEX_SERVER_URL={0}; Ctrl+C stops it.", server.BaseUrl);
                quit.Wait();
            }
            return 0;
        }
    }
}
