// Stand-in for the game's lobby and update server, which is not rebuilt here.
// Usage: mono LobbyServer.exe FOLDER [ADDRESS=127.0.0.1] [PORT=8088]
//   /ip                          the caller's address as plain text
//   /drasania.php?a=2&b=IP|PORT|NAME
//                                registers or refreshes that player and answers the player list,
//                                "@name:ip:port@name:ip:port"; a player that has not polled for
//                                PlayerTimeout drops out
//   /anything else               the file of that name in FOLDER (version.txt, DrasaNia.upd)
// Every request is logged on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

static class LobbyServer
{
    static readonly TimeSpan PlayerTimeout = TimeSpan.FromSeconds(30);

    class Player
    {
        public string Name, Ip, Port;
        public DateTime LastSeen;
    }

    static void Main(string[] args)
    {
        string folder = args[0];
        string address = args.Length > 1 ? args[1] : "127.0.0.1";
        string port = args.Length > 2 ? args[2] : "8088";
        Dictionary<string, Player> players = new Dictionary<string, Player>();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://" + address + ":" + port + "/");
        listener.Start();
        Console.WriteLine("listening on " + address + ":" + port + ", files from " + Path.GetFullPath(folder));
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            int status = 200;
            byte[] body;
            string path = request.Url.AbsolutePath.TrimStart('/');
            string file = Path.Combine(folder, Path.GetFileName(path));
            if (path == "ip")
            {
                body = Encoding.ASCII.GetBytes(request.RemoteEndPoint.Address.ToString());
            }
            else if (path == "drasania.php" && request.QueryString["a"] == "2")
            {
                string[] player = (request.QueryString["b"] ?? "").Split('|');
                if (player.Length == 3)
                {
                    players[player[0] + ":" + player[1]] = new Player { Ip = player[0], Port = player[1], Name = player[2], LastSeen = DateTime.UtcNow };
                }
                else
                {
                    status = 400;
                }
                foreach (string key in players.Where(p => DateTime.UtcNow - p.Value.LastSeen > PlayerTimeout).Select(p => p.Key).ToList())
                {
                    players.Remove(key);
                }
                body = Encoding.ASCII.GetBytes(string.Concat(players.Values.Select(p => "@" + p.Name + ":" + p.Ip + ":" + p.Port)));
            }
            else if (path.Length > 0 && File.Exists(file))
            {
                body = File.ReadAllBytes(file);
            }
            else
            {
                status = 404;
                body = new byte[0];
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + request.RemoteEndPoint.Address + " GET " + request.RawUrl + " -> " + status + " " + Encoding.ASCII.GetString(body.Take(200).ToArray()).Replace("\n", " ").Replace("\r", "").Replace("\0", ""));
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
