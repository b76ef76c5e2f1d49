/*
 * Drives WeChartApiUtil against a local WeChatServer, started on a free port for each test and
 * stopped in Dispose. The tests get tokens, turn articles into JSON with their images uploaded,
 * then upload the articles and send them to the listed followers. Client points both ApiUrl and
 * FileApiUrl at that server, so every request goes to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommUtility.Utils.WeChartUtils;
using CommUtility.Utils.WeChartUtils.Model;
using CommUtility.Utils.WebUtils;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace CommUtility.Tests
{
    public class WeChartApiUtilTests : IDisposable
    {
        private static readonly string[] Followers = { "of1", "of2", "of3", "of4", "of5" };
        private readonly WeChatServer server = new WeChatServer(FreePort.Next(), "appid1", "secret1", 2, Followers);
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public WeChartApiUtilTests()
        {
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        private WeChartApiUtil Client(string secret)
        {
            return new WeChartApiUtil("appid1", secret) { ApiUrl = server.BaseUrl, FileApiUrl = server.BaseUrl };
        }

        private string WriteFile(string name)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x00, 0xFF });
            return path;
        }

        [Fact]
        public void ArticlesAreUploadedAndSentToEveryFollower()
        {
            RecordingLog log = RecordingLog.Instance;
            WeChartApiUtil api = Client("secret1");
            string token = api.GetToken();
            // missing is never created, so the third article's cover cannot be uploaded.
            string a = WriteFile("Pic.png"), b = WriteFile("b.jpg"), missing = Path.Combine(dir, "missing.png");
            var articles = new List<ArticleModel>
            {
                new ArticleModel { Title = "one \"1\" \\", MediaType = "thumb", MediaPath = WriteFile("cover1.png"), ShowCoverPic = true,
                    Content = "<p><img src=\"" + a + "\"/>\n\t\\<IMG SRC='" + b + "'/><img src=\"" + a + "\"/></p>" },
                new ArticleModel { Title = "two", MediaType = "thumb", MediaPath = WriteFile("cover2.png"), Content = "<p>text</p>" },
                new ArticleModel { Title = "three", MediaType = "thumb", MediaPath = missing, Content = "<p>gone</p>" },
            };

            string json = api.GenerateArticlesJson(token, articles);

            JArray written = (JArray)JObject.Parse(json)["articles"];
            // The article with the missing cover is dropped, and the log check below shows it was
            // reported as an error.
            Assert.Equal(new[] { "one \"1\" \\", "two" }, written.Select(x => (string)x["title"]));
            string content = (string)written[0]["content"];
            // Local paths in src are replaced by server URLs under /mmbiz/, and the src value is
            // rewritten with single quotes.
            Assert.StartsWith("<p><img src='" + server.BaseUrl + "/mmbiz/", content);
            // The upload URL ends with the file's name in its original case. The text between the
            // tags, including the newline, tab and backslash, stays as written.
            Assert.Contains("/Pic.png'/>\n\t\\<IMG SRC='", content);
            Assert.DoesNotContain(dir, content);
            List<string> urls = WebUtil.MatchHtml(content);
            Assert.Equal(2, urls.Count);
            Assert.All(urls, url => Assert.StartsWith(server.BaseUrl + "/mmbiz/", url));
            // MatchHtml lists distinct URLs, so splitting on the first one and counting the pieces
            // shows that both uses of Pic.png point at the same uploaded URL.
            Assert.Equal(2, content.Split(new[] { urls[0] }, StringSplitOptions.None).Length - 1);
            Assert.Contains("Error|WeChartApiUtil|NotExists:" + missing, log.Entries);

            string newsId = api.UploadArticles(token, json);
            List<string> openIds = api.GetOpenIDs(token);
            // All five followers come back, in their original order.
            Assert.Equal(Followers, openIds);
            JObject sent = JObject.Parse(api.Send(token, api.GenerateArticleJson4Send(newsId, openIds)));
            Assert.Equal(0, (int)sent["errcode"]);
        }

        [Fact]
        public void TokenExpiresWhenANewerOneIsIssued()
        {
            WeChartApiUtil api = Client("secret1");
            string older = api.GetToken();
            string newest = api.GetToken();
            Assert.True(api.TokenExpired(older));
            Assert.False(api.TokenExpired(newest));
        }

        [Fact]
        public void WrongSecretMakesGetTokenThrow()
        {
            // A secret other than secret1 makes GetToken throw NullReferenceException, which this
            // test expects.
            Assert.Throws<NullReferenceException>(() => Client("wrong").GetToken());
        }
    }
}
