// Starts the stand-in Travco XML service (see TravcoStandIn.cs): dotnet run --project stubs/TravcoServer [port]
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace TravcoServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            TravcoStandIn server = new TravcoStandIn(Path.Combine(AppContext.BaseDirectory, "Inventory.xml"),
                ConfigurationManager.AppSettings["AgentCode"], ConfigurationManager.AppSettings["AgentPassword"]);
            server.Start(port);
            Console.WriteLine("Travco stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
