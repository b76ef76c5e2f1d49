// Starts the stand-in servers on 127.0.0.1 and serves until the process is ended.
using System;
using System.Linq;
using System.Threading;

namespace StandIns
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: mono StandIns.exe <wechat-port> <appid> <secret> <page-size> [openid ...]");
                return 2;
            }
            WeChatServer weChat = new WeChatServer(int.Parse(args[0]), args[1], args[2], int.Parse(args[3]), args.Skip(4));
            weChat.Start();
            Console.WriteLine("chat platform stand-in: " + weChat.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
