// Starts one of the stand-in services of this folder on 127.0.0.1 until the process is stopped.
using System;
using System.Threading;

namespace WebServiceStubs
{
    public static class Program
    {
        private const string Usage = @"usage:
  WebServiceStubs.exe twitter PORT API_KEY API_SECRET STATUSES.json
  WebServiceStubs.exe storage PORT ACCESS_TOKEN [LOSE_CHUNK_INDEX [TIMES]]";

        public static int Main(string[] args)
        {
            LoopbackServer server;
            if (args.Length == 5 && args[0] == "twitter")
                server = new TwitterApiServer(int.Parse(args[1]), args[2], args[3], args[4]);
            else if (args.Length >= 3 && args.Length <= 5 && args[0] == "storage")
                server = new StorageServer(int.Parse(args[1]), args[2],
                                           args.Length > 3 ? int.Parse(args[3]) : -1, args.Length > 4 ? int.Parse(args[4]) : 1);
            else
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Console.WriteLine("{0} stand-in listening on {1}; Ctrl+C stops it.", args[0], server.BaseAddress);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
