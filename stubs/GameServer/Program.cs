// Stand-in for the game server, which is not part of this project: it listens on 127.0.0.1 and
// answers each command ("actionid=…&uid=…&parent=…&MsgId=N") with the JSON that the pages read:
// Msg "success" when the command names a uid and a parent, another Msg otherwise; command 3921
// also gets GameId, StartTime and EndTime (this week's rank period from today, UTC). It changes
// nothing.
using System;
using System.Collections.Specialized;
using System.Threading;
using System.Web;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServer
{
    public class Command : WebSocketBehavior
    {
        public const int KingDemoGameId = 1;

        protected override void OnMessage(MessageEventArgs e)
        {
            NameValueCollection command = HttpUtility.ParseQueryString(e.Data);
            bool ok = !string.IsNullOrEmpty(command["uid"]) && !string.IsNullOrEmpty(command["parent"]);
            string reply = "{\"Msg\":\"" + (ok ? "success" : "uid and parent are required") + "\"";
            if (command["actionid"] == "3921")
            {
                long start = new DateTimeOffset(DateTime.UtcNow.Date).ToUnixTimeSeconds();
                reply += ",\"GameId\":" + KingDemoGameId + ",\"StartTime\":" + start + ",\"EndTime\":" + (start + 7 * 86400);
            }
            Send(reply + "}");
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            WebSocketServer server = new WebSocketServer(args.Length > 0 ? args[0] : "ws://127.0.0.1:8095");
            server.AddWebSocketService<Command>("/");
            server.Start();
            Console.WriteLine("game server stand-in listening on " + server.Address + ":" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
