// Gw2ApiStub: starts the stand-in for the GW2 API v1 service (see StubServer.cs).
// Usage: Gw2ApiStub PORT [DATA_FOLDER]; the data folder is data/ beside the program by default.
using System;
using System.IO;
using System.Threading;

namespace Gw2ApiStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            using (new StubServer(port, dataFolder))
            {
                Console.WriteLine("Serving the GW2 API v1 stand-in on http://127.0.0.1:" + port + "/v1 from " + dataFolder);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
