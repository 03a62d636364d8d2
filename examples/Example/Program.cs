using System;
using System.Linq;
using MessageGrabber;
using RestSharp;
using SnagitDotNetRes;

namespace Example
{
    public static class Program
    {
        private const string Usage = @"usage:
  Example.exe strings NAME...                                   print string resources by name
  Example.exe messages BASE_URL KEY SECRET HANDLE [FILTER...]   print a handle's messages (replies and retweets included)";

        public static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "strings" when args.Length > 1:
                    foreach (string name in args.Skip(1))
                        Console.WriteLine("{0} = {1}", name, SnagitResources.Manager.GetString(name, Resources.Culture));
                    return 0;
                case "messages" when args.Length > 4:
                    var grabber = new MessageGrabberTwitter(args[2], args[3], new RestClient(args[1]));
                    foreach (Message m in grabber.GetMessages(new TwitterGetMessagesSearchInfo(args[4], true, true, 100, args.Skip(5).ToArray())))
                        Console.WriteLine("{0} {1:u} {2} ({3}): {4} [{5} links]", m.UniqueId, m.CreationTime, m.Username, m.Handle, m.Text, m.Links.Count);
                    return 0;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }
    }
}
