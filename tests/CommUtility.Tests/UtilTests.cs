/*
 * Checks three helpers: GZipUtil.Compress against the framework's GZipStream, LogUtil forwarding
 * every level to the installed logger, and WebUtil.MatchHtml extracting image sources.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using CommUtility.Utils.FileUtils;
using CommUtility.Utils.LogUtils;
using CommUtility.Utils.WebUtils;
using Xunit;

namespace CommUtility.Tests
{
    public class UtilTests
    {
        [Fact]
        public void GZipCompressDecompressesToTheInput()
        {
            // A long run of one letter plus two multi-byte UTF-8 characters, so the data
            // compresses well and the non-ASCII bytes must survive the round trip.
            byte[] raw = Encoding.UTF8.GetBytes(new string('a', 1000) + "压缩");
            byte[] packed = GZipUtil.Compress(raw);

            var output = new MemoryStream();
            // Decompressing with GZipStream requires Compress to emit standard gzip data.
            using (var gz = new GZipStream(new MemoryStream(packed), CompressionMode.Decompress))
            {
                gz.CopyTo(output);
            }
            Assert.Equal(raw, output.ToArray());
        }

        [Fact]
        public void LogUtilHandsEveryCallToTheLogger()
        {
            RecordingLog log = RecordingLog.Instance;
            // Reading Instance already ran RecordingLog's static constructor and installed it, so
            // this second assignment has no effect, as Assert.Same confirms.
            LogUtil.Log = new RecordingLog();
            Assert.Same(log, LogUtil.Log);

            // The log is shared by all tests, so a fresh id picks out only this test's entries.
            string id = Guid.NewGuid().ToString("N");
            LogUtil.Error(typeof(UtilTests), "e" + id);
            LogUtil.Error(typeof(UtilTests), new Exception("ex-e" + id));
            LogUtil.Debug(typeof(UtilTests), "d" + id);
            LogUtil.Debug(typeof(UtilTests), new Exception("ex-d" + id));
            LogUtil.Warn(typeof(UtilTests), "w" + id);
            LogUtil.Warn(typeof(UtilTests), new Exception("ex-w" + id));
            LogUtil.Fatal(typeof(UtilTests), "f" + id);
            LogUtil.Fatal(typeof(UtilTests), new Exception("ex-f" + id));
            LogUtil.Info(typeof(UtilTests), "i" + id);
            LogUtil.Info(typeof(UtilTests), new Exception("ex-i" + id));

            var mine = log.Entries.FindAll(e => e.EndsWith(id));
            Assert.Equal(new[]
            {
                "Error|UtilTests|e" + id, "Error|UtilTests|ex-e" + id,
                "Debug|UtilTests|d" + id, "Debug|UtilTests|ex-d" + id,
                "Warn|UtilTests|w" + id, "Warn|UtilTests|ex-w" + id,
                "Fatal|UtilTests|f" + id, "Fatal|UtilTests|ex-f" + id,
                "Info|UtilTests|i" + id, "Info|UtilTests|ex-i" + id,
            }, mine);
        }

        [Fact]
        public void MatchHtmlFindsEachImageSourceOnce()
        {
            string html = "<p><img src=\"/img/a.png\"/><IMG SRC='/IMG/B.JPG'><img src='/img/a.png'/><img src='/img/d.gif' alt='x.png'><img src=\"/img/c.png\"></p>";

            // The repeated a.png is listed once, and the upper-case tag and attribute are matched.
            // Neither the gif source nor the png named in alt appears.
            Assert.Equal(new[] { "/img/a.png", "/IMG/B.JPG", "/img/c.png" }, WebUtil.MatchHtml(html));
        }
    }
}
