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
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: mono StandIns.exe <wechat-port> <arcgis-port> <appid> <secret> <page-size> [openid ...]");
                return 2;
            }
            WeChatServer weChat = new WeChatServer(int.Parse(args[0]), args[2], args[3], int.Parse(args[4]), args.Skip(5));
            weChat.Start();
            Console.WriteLine("chat platform stand-in: " + weChat.BaseUrl);
            ArcGISServer arcGIS = new ArcGISServer(int.Parse(args[1]));
            arcGIS.Start();
            Console.WriteLine("ArcGIS service stand-in: " + arcGIS.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
