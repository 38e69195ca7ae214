// Console host of the stand-in for the CS1K REST call-control service (see Cs1kRestServer.cs).
// Usage: mono RestServer.exe [port] [line ...]   e.g.  mono RestServer.exe 8080 +15551234
// Then on standard input: "ring <line> <from>" rings the line, "quit" stops.
namespace RestServer
{
    using System;
    using System.Linq;
    using System.Threading;

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (Cs1kRestServer server = new Cs1kRestServer(port))
            {
                foreach (string line in args.Skip(1))
                {
                    server.AddLine(line);
                }
                server.Start();
                Console.WriteLine("CS1K REST stand-in listening on " + server.BaseUrl + ", lines: " + string.Join(" ", args.Skip(1)));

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
                        try
                        {
                            Console.WriteLine(server.RingLine(words[1], words[2]));
                        }
                        catch (ArgumentException e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
                // No console (started in the background): serve until killed.
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
