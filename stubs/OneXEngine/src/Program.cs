// Stand-in for the OneX engine (onexcengine.exe): the program OneXProcessManager starts from the
// registry's OneXEnginePath with "/signalprotocol=1 /disableautologin". It serves SparkXML on
// 127.0.0.1 at the ServerPort of ...\Galdevia Microsoft Lync Integration\OneXSparkXMLProvider
// (HKLM, default 6225) until the add-in sends ShutdownRequest. Its stored settings and the call
// server's users are the lines of onexcengine.settings beside it: "Name=Value" for a setting
// (SipUserAccount, SipUserPassword, SipProxyServerList, ...), "user Extension=Password" for a
// user who may log in and "feature Name=on|off" for a feature button of the extension (ec500,
// extnd-call). Settings the add-in changes are written back to that file. On standard input,
// "ring <user> <from> [name]" rings the logged-in user with a call from <from>, "quit" stops it.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace OneXEngine
{
    public static class Program
    {
        private static readonly string[] RegistryPaths =
        {
            "SOFTWARE\\Galdevia\\Galdevia Microsoft Lync Integration\\OneXSparkXMLProvider",
            "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia Microsoft Lync Integration\\OneXSparkXMLProvider"
        };

        public static int Main(string[] args)
        {
            int port = ReadPort();
            string settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "onexcengine.settings");
            OneXEngineServer server = new OneXEngineServer(port);
            if (File.Exists(settingsFile))
            {
                foreach (string line in File.ReadAllLines(settingsFile))
                {
                    int equals = line.IndexOf('=');
                    if (equals < 1)
                        continue;
                    string name = line.Substring(0, equals).Trim();
                    string value = line.Substring(equals + 1).Trim();
                    if (name.StartsWith("user "))
                        server.Users[name.Substring(5).Trim()] = value;
                    else if (name.StartsWith("feature "))
                        server.Features[name.Substring(8).Trim()] = value;
                    else
                        server.SetSetting(name, value);
                }
            }
            server.SettingsChanged += delegate
            {
                File.WriteAllLines(settingsFile,
                    server.GetSettings().Select(s => s.Key + "=" + s.Value)
                        .Concat(server.Users.Select(u => "user " + u.Key + "=" + u.Value))
                        .Concat(server.Features.Select(f => "feature " + f.Key + "=" + f.Value)).ToArray());
            };
            ManualResetEvent shutdown = new ManualResetEvent(false);
            server.ShutdownRequested += delegate { shutdown.Set(); };
            try
            {
                server.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("OneXEngine: cannot listen on 127.0.0.1:" + port + ": " + ex.Message);
                return 1;
            }
            Console.WriteLine("OneXEngine: listening on 127.0.0.1:" + port + " (" + string.Join(" ", args) + ")");
            new Thread(() => ReadCommands(server, shutdown)) { IsBackground = true }.Start();
            shutdown.WaitOne();
            // Let the ShutdownResponse reach the add-in before the socket goes.
            Thread.Sleep(500);
            server.Stop();
            // Under Mono a thread still waiting for a console line would keep the process.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// Without a console (started by the add-in from a window) there are no commands and the
        /// engine runs until the ShutdownRequest.
        /// </summary>
        private static void ReadCommands(OneXEngineServer server, ManualResetEvent shutdown)
        {
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 1 && words[0] == "quit")
                {
                    shutdown.Set();
                    return;
                }
                if (words.Length >= 3 && words[0] == "ring")
                {
                    try
                    {
                        Console.WriteLine(server.RingUser(words[1], words[2], string.Join(" ", words.Skip(3))));
                    }
                    catch (ArgumentException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }

        private static int ReadPort()
        {
            foreach (string path in RegistryPaths)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    int port;
                    if (key != null && Int32.TryParse(key.GetValue("ServerPort", string.Empty) as string, out port))
                        return port;
                }
            }
            return 6225;
        }
    }
}
