using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CaptureDotNet.AudioDevices;
using CaptureInterop.AudioDevices;
using MessageGrabber;
using ObsaDex.CloudServices.Api;
using ObsaDex.CloudServices.Api.Clients.Upload;
using ObsaDex.CloudServices.Api.OAuth;
using RestSharp;
using SnagitDotNetRes;

namespace Example
{
    public static class Program
    {
        private const string Usage = @"usage:
  Example.exe mics                                              list the available microphones and their levels (Windows only)
  Example.exe strings NAME...                                   print string resources by name
  Example.exe messages BASE_URL KEY SECRET HANDLE [FILTER...]   print a handle's messages (replies and retweets included)
  Example.exe upload BASE_URL ACCESS_TOKEN FILE                 upload a file to the storage service";

        public static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "mics":
                    // As the engine's recorder does: devices allowed, only the available ones, each metered
                    // for a moment as its UI does while it shows the list.
                    using (var devices = new CAudioDeviceWrapper(false))
                    {
                        foreach (AudioDeviceContainer device in devices.GetAvailableAudioDevices())
                        {
                            device.StartVolumeReporting();
                            Thread.Sleep(1000);
                            device.StopVolumeReporting();
                            Console.WriteLine("{0}: {1} (level {2})", device.AudioId, device.Name, device.PreRecordingVolumeLevel);
                        }
                    }
                    return 0;
                case "strings" when args.Length > 1:
                    foreach (string name in args.Skip(1))
                        Console.WriteLine("{0} = {1}", name, SnagitResources.Manager.GetString(name, Resources.Culture));
                    return 0;
                case "messages" when args.Length > 4:
                    var grabber = new MessageGrabberTwitter(args[2], args[3], new RestClient(args[1]));
                    foreach (Message m in grabber.GetMessages(new TwitterGetMessagesSearchInfo(args[4], true, true, 100, args.Skip(5).ToArray())))
                        Console.WriteLine("{0} {1:u} {2} ({3}): {4} [{5} links]", m.UniqueId, m.CreationTime, m.Username, m.Handle, m.Text, m.Links.Count);
                    return 0;
                case "upload" when args.Length == 4:
                    var storage = new StorageClient(new FixedTokenProvider(args[2]), args[1]);
                    storage.UploadProgressChanged += (s, e) => Console.WriteLine("{0}: {1} of {2} bytes sent", e.FileName, e.BytesSent, e.TotalBytes);
                    ObsaDexFile file = storage.Upload(args[3]);
                    Console.WriteLine("id {0}\ncontent {1}", file.Id, file.ContentUrl);
                    return 0;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        /// <summary>The caller's token provider: here, one fixed token given on the command line.</summary>
        private class FixedTokenProvider : IOauth2AccessTokenProvider
        {
            private readonly string _token;
            public FixedTokenProvider(string token) { _token = token; }
            public ObsaDexAccessToken GetAccessToken() => new ObsaDexAccessToken { AccessToken = _token };
            public Task<ObsaDexAccessToken> GetAccessTokenAsync() => Task.FromResult(GetAccessToken());
        }
    }
}
