// Stand-in for the chat platform's HTTP API (api.weixin.qq.com and file.api.weixin.qq.com),
// answering the calls that WeChartApiUtil makes. It keeps tokens, uploaded media, news items and
// its followers in memory; both of WeChartApiUtil's addresses point at it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class WeChatServer : StandInServer
    {
        private readonly string appid;
        private readonly string secret;
        private readonly int pageSize;
        private readonly List<string> followers;

        private readonly HashSet<string> issuedTokens = new HashSet<string>();
        private string currentToken;
        private readonly Dictionary<string, byte[]> media = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, JArray> news = new Dictionary<string, JArray>();
        private long lastMsgId;

        public WeChatServer(int port, string appid, string secret, int pageSize, IEnumerable<string> followers)
            : base(port)
        {
            this.appid = appid;
            this.secret = secret;
            this.pageSize = pageSize;
            this.followers = followers.ToList();
        }

        protected override string Handle(HttpListenerRequest request, byte[] body)
        {
            var query = request.QueryString;
            string path = request.Url.AbsolutePath;
            if (path == "/cgi-bin/token")
            {
                return IssueToken(query["grant_type"], query["appid"], query["secret"]);
            }
            string tokenError = CheckToken(query["access_token"]);
            switch (path)
            {
                case "/cgi-bin/menu/get":
                    // Always an empty menu here, whereas the real menu/get returns the menu
                    // configured for the account.
                    return tokenError ?? "{\"menu\":{\"button\":[]}}";
                case "/cgi-bin/media/upload":
                    return tokenError ?? UploadMedia(query["type"], request.ContentType, body);
                case "/cgi-bin/media/uploadimg":
                    return tokenError ?? UploadImage(request.ContentType, body);
                case "/cgi-bin/media/uploadnews":
                    return tokenError ?? UploadNews(JObject.Parse(Encoding.UTF8.GetString(body)));
                case "/cgi-bin/user/get":
                    return tokenError ?? ListFollowers(query["next_openid"]);
                case "/cgi-bin/message/mass/send":
                    return tokenError ?? MassSend(JObject.Parse(Encoding.UTF8.GetString(body)));
            }
            return null;
        }

        private static string Error(int errcode, string errmsg)
        {
            return new JObject { { "errcode", errcode }, { "errmsg", errmsg } }.ToString(Formatting.None);
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// A fresh token for this server's appid and secret; it expires the one issued before it.
        /// </summary>
        private string IssueToken(string grantType, string appid, string secret)
        {
            if (grantType != "client_credential") return Error(40002, "invalid grant_type");
            if (appid != this.appid) return Error(40013, "invalid appid");
            if (secret != this.secret) return Error(40001, "invalid credential, secret is wrong");
            currentToken = NewId();
            issuedTokens.Add(currentToken);
            // expires_in is only reported: tokens here never lapse with time, only when a newer
            // one is issued.
            return new JObject { { "access_token", currentToken }, { "expires_in", 7200 } }.ToString(Formatting.None);
        }

        /// <summary>
        /// Null for the newest token, else the error reply for an expired or unknown one.
        /// </summary>
        private string CheckToken(string token)
        {
            if (token != null && token == currentToken) return null;
            if (token != null && issuedTokens.Contains(token)) return Error(42001, "access_token expired");
            return Error(40001, "invalid credential, access_token is invalid or not latest");
        }

        private string UploadMedia(string type, string contentType, byte[] body)
        {
            // Only the type is checked, whereas the real upload also limits each type's file size
            // and format.
            if (!new[] { "image", "voice", "video", "thumb" }.Contains(type)) return Error(40004, "invalid media type");
            byte[] file = Multipart.ReadFile(contentType, body, "media", out _);
            if (file == null) return Error(41005, "media data missing");
            string mediaId = NewId();
            media[mediaId] = file;
            return new JObject { { "type", type }, { "media_id", mediaId }, { "created_at", DateTimeOffset.UtcNow.ToUnixTimeSeconds() } }.ToString(Formatting.None);
        }

        private string UploadImage(string contentType, byte[] body)
        {
            string fileName;
            byte[] file = Multipart.ReadFile(contentType, body, "media", out fileName);
            if (file == null) return Error(41005, "media data missing");
            string imageId = NewId();
            media[imageId] = file;
            // The URL points back at this server, where nothing is served under /mmbiz (Handle
            // gives null, so a 404). The real uploadimg returns a URL on the platform's image host
            // and accepts only jpg or png up to 1 MB.
            return new JObject { { "url", BaseUrl + "/mmbiz/" + imageId + "/" + fileName } }.ToString(Formatting.None);
        }

        private string UploadNews(JObject json)
        {
            JArray articles = json["articles"] as JArray;
            if (articles == null || articles.Count == 0) return Error(44003, "empty news data");
            foreach (JToken article in articles)
            {
                string thumb = (string)article["thumb_media_id"];
                if (thumb == null || !media.ContainsKey(thumb)) return Error(40007, "invalid media_id " + thumb);
            }
            string mediaId = NewId();
            news[mediaId] = articles;
            return new JObject { { "type", "news" }, { "media_id", mediaId }, { "created_at", DateTimeOffset.UtcNow.ToUnixTimeSeconds() } }.ToString(Formatting.None);
        }

        /// <summary>
        /// One page of followers after next_openid (from the first with an empty one); next_openid
        /// of the reply is the page's last follower, and empty once there are none left.
        /// </summary>
        private string ListFollowers(string nextOpenid)
        {
            int start = 0;
            if (!string.IsNullOrEmpty(nextOpenid))
            {
                start = followers.IndexOf(nextOpenid) + 1;
                if (start == 0) return Error(40003, "invalid openid " + nextOpenid);
            }
            // pageSize comes from the command line, whereas the real user/get returns up to 10000
            // openids per call.
            List<string> page = followers.Skip(start).Take(pageSize).ToList();
            return new JObject
            {
                { "total", followers.Count },
                { "count", page.Count },
                { "data", new JObject { { "openid", new JArray(page) } } },
                { "next_openid", page.Count > 0 ? page[page.Count - 1] : "" }
            }.ToString(Formatting.None);
        }

        private string MassSend(JObject json)
        {
            string mediaId = (string)json.SelectToken("mpnews.media_id");
            if (mediaId == null || !news.ContainsKey(mediaId)) return Error(40007, "invalid media_id " + mediaId);
            JArray touser = json["touser"] as JArray;
            if (touser == null || touser.Count == 0) return Error(40130, "invalid openid list size");
            foreach (JToken openid in touser)
            {
                if (!followers.Contains((string)openid)) return Error(40003, "invalid openid " + openid);
            }
            lastMsgId++;
            return new JObject { { "errcode", 0 }, { "errmsg", "send job submission success" }, { "msg_id", lastMsgId } }.ToString(Formatting.None);
        }
    }
}
