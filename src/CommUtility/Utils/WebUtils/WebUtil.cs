using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace CommUtility.Utils.WebUtils
{
    public class WebUtil
    {

        /// <summary>
        /// Sends data as a UTF-8 form body exactly as given, so the caller must URL-encode the
        /// values. A non-success HTTP status makes GetResponse throw WebException.
        /// </summary>
        public static string PostData(string url, string data)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            byte[] bytes = Encoding.UTF8.GetBytes(data);
            using (Stream reqSm = request.GetRequestStream())//获取请求流
            {
                reqSm.Write(bytes, 0, bytes.Length);//把参数数据写入请求流
            }

            string postResult = null;
            using (HttpWebResponse wr = request.GetResponse() as HttpWebResponse)
            {
                StreamReader reader=new StreamReader(wr.GetResponseStream());
                postResult = reader.ReadToEnd();
                reader.Close();
            }
            return postResult;
        }

        /// <summary>
        /// 正则匹配HTML内的img标签中src所指资源
        /// </summary>
        /// <param name="html"></param>
        /// <returns>src所指资源的URL List</returns>
        public static List<string> MatchHtml(string html)
        {
            // Normalises quotes itself and matches without regard to case, so callers get the
            // same src text, in its own case, whether or not they turned quotes first.
            html = html.Replace("\"", "'");
            List<string> imgList = new List<string>();
            Regex reg = new Regex("src='([^']+\\.(png|jpg))'", RegexOptions.IgnoreCase);
            foreach (Match m in reg.Matches(html))
            {
                string src = m.Groups[1].Value;
                // Duplicate sources are kept once, in first-seen order.
                if (!imgList.Contains(src))
                {
                    imgList.Add(src);
                }
            }
            return imgList;
        }
    }
}
