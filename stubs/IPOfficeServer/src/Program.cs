// Console host of the stand-in for the IP Office server (see IpoServer.cs).
// Usage: mono IPOfficeServer.exe [port] [name:password:extension ...]
//   e.g. mono IPOfficeServer.exe 8000 201:1234:201 202:1234:202
// Then on standard input: "ring <extension> <from>" rings a user, "voicemail <extension> <from>"
// leaves a message, "photo <name> <file>" gives a user a photo, "outofservice" and "inservice" take
// the switch out of service and back, "quit" stops.
namespace IPOfficeServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8000;
            string[] users = args.Length > 1 ? args.Skip(1).ToArray() : new[] { "201:1234:201", "202:1234:202" };
            using (IpoServer server = new IpoServer(port))
            {
                foreach (string user in users)
                {
                    string[] parts = user.Split(':');
                    server.AddUser(parts[0], parts[1], parts[2]);
                }
                server.Start();
                Console.WriteLine("IP Office stand-in listening on http://127.0.0.1:" + port + "/inyama/service, users: " + string.Join(" ", users));

                string command;
                while ((command = Console.ReadLine()) != null)
                {
                    string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 1 && words[0] == "quit")
                    {
                        return 0;
                    }
                    if (words.Length == 3 && words[0] == "ring")
                    {
                        Console.WriteLine(server.RingUser(words[1], words[2]));
                    }
                    try
                    {
                        if (words.Length == 3 && words[0] == "voicemail")
                        {
                            server.LeaveVoiceMail(words[1], words[2]);
                        }
                        if (words.Length == 3 && words[0] == "photo")
                        {
                            server.SetPhoto(words[1], "image/" + Path.GetExtension(words[2]).TrimStart('.').ToLowerInvariant(), File.ReadAllBytes(words[2]));
                        }
                    }
                    catch (Exception e) when (e is ArgumentException || e is IOException)
                    {
                        Console.WriteLine(e.Message);
                    }
                    if (words.Length == 1 && (words[0] == "outofservice" || words[0] == "inservice"))
                    {
                        server.SetSwitchInService(words[0] == "inservice");
                    }
                }
                // No console (started in the background): serve until killed.
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
