/*
 * Wraps the WeChat official-account HTTP API for mass-sending news articles. A caller gets an
 * access token from the stored appid and secret, then builds the articles JSON with
 * GenerateArticlesJson, which uploads each thumbnail and every png or jpg image in the content.
 * UploadArticles posts that JSON and returns a media_id, and GetOpenIDs collects follower OpenIDs
 * page by page. GenerateArticleJson4Send and Send then build and post the mass message. The token
 * is not cached; every call takes it as a parameter.
 */
using CommUtility.Utils.HttpUtils;
using CommUtility.Utils.LogUtils;
using CommUtility.Utils.WeChartUtils.Model;
using CommUtility.Utils.WebUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CommUtility.Utils.WeChartUtils
{
    public class WeChartApiUtil
    {
        /// <summary>
        /// Set once by the constructor and read only by the parameterless GetToken.
        /// </summary>
        private string appid = string.Empty;
        private string secret = string.Empty;

        public WeChartApiUtil(string appid, string secret)
        {
            this.appid = appid;
            this.secret = secret;
        }

        /// <summary>
        /// 接口地址，默认 https://api.weixin.qq.com
        /// </summary>
        public string ApiUrl { get; set; } = "https://api.weixin.qq.com";

        /// <summary>
        /// 多媒体文件接口地址，默认 http://file.api.weixin.qq.com
        /// </summary>
        public string FileApiUrl { get; set; } = "http://file.api.weixin.qq.com";

        /// <summary>
        /// 获取AccessToken
        /// </summary>
        /// <returns></returns>
        public string GetToken()
        {
            return GetToken(appid, secret);
        }

        /// <summary>
        /// 根据appid及secret获取AccessToken
        /// </summary>
        /// <param name="appid"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        private string GetToken(string appid, string secret)
        {
            // If the reply has no access_token field, the indexer yields null and ToString throws
            // instead of returning a token.
            return JObject.Parse(HttpRequestUtil.RequestUrl(string.Format(ApiUrl + "/cgi-bin/token?grant_type=client_credential&appid={0}&secret={1}", appid, secret)))["access_token"].ToString();
        }

        /// <summary>
        /// access_token是否过期
        /// </summary>
        /// <param name="access_token"></param>
        /// <returns></returns>
        public Boolean TokenExpired(string access_token)
        {
            // Fetching the menu acts as a probe: only errcode 42001 counts as expired, and any
            // other error returns false.
            JObject job = JObject.Parse(HttpRequestUtil.RequestUrl(string.Format(ApiUrl + "/cgi-bin/menu/get?access_token={0}", access_token)));
            if (job["errcode"] != null && job["errcode"].ToString() == "42001")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 上传图文消息素材
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="type"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public string UploadMedia(string access_token, string type, string path)
        {
            // Uploads through FileApiUrl and returns media_id, which GenerateArticlesJson writes
            // as thumb_media_id.
            return JObject.Parse(HttpRequestUtil.HttpUploadFile(string.Format(FileApiUrl + "/cgi-bin/media/upload?access_token={0}&type={1}", access_token, type), path))["media_id"].ToString();
        }

        /// <summary>
        /// 上传图文消息内的图片获取URL
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public string UploadMedia(string access_token, string path)
        {
            // Uses ApiUrl rather than FileApiUrl and returns the hosted image url that replaces a
            // src in the article content.
            return JObject.Parse(HttpRequestUtil.HttpUploadFile(string.Format(ApiUrl + "/cgi-bin/media/uploadimg?access_token={0}", access_token), path))["url"].ToString();
        }

        /// <summary>
        /// 生成图文消息JSON字串
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="articles"></param>
        /// <returns></returns>
        public string GenerateArticlesJson(string access_token, List<ArticleModel> articles)
        {
            StringBuilder postData = new StringBuilder();
            Boolean needsComma = false;
            postData.Append("{\"articles\":[");
            foreach (ArticleModel model in articles)
            {
                // A missing media file is logged and its article left out, so the result can hold
                // fewer articles or none, as {"articles":[]}.
                if (!File.Exists(model.MediaPath))
                {
                    LogUtil.Error(typeof(WeChartApiUtil), "NotExists:" + model.MediaPath);
                    continue;
                }
                string mediaId = UploadMedia(access_token, model.MediaType, model.MediaPath);//上传图文消息素材
                // needsComma turns true only after an article is written, so skipping the first
                // article leaves no leading comma.
                if (needsComma) { postData.Append(","); }
                postData.Append("{");
                postData.Append("\"thumb_media_id\":\"" + mediaId + "\",");
                // The article's own texts are written as JSON strings, escaped.
                postData.Append("\"author\":" + JsonConvert.ToString(model.Author) + ",");
                postData.Append("\"title\":" + JsonConvert.ToString(model.Title) + ",");
                postData.Append("\"content_source_url\":" + JsonConvert.ToString(model.TextUrl) + ",");
                // Quotes are turned into single quotes before matching. MatchHtml does the same and
                // keeps the case, so every src it returns, in its quotes, is an exact substring
                // here and Replace finds it.
                string content = model.Content.Replace("\"", "'");
                List<string> imgList = WebUtil.MatchHtml(content);
                string url = "";
                // Each distinct src is uploaded once, because MatchHtml drops duplicates, and
                // every quoted occurrence is replaced, so a src inside a longer one is left alone.
                foreach (string img in imgList)
                {
                    // Each src is uploaded as a file path, and its quoted occurrences are
                    // replaced, so <img src='a.jpg'> becomes <img src='url'> with the returned
                    // url.
                    url = UploadMedia(access_token, img);//上传图文消息内的图片获取URL
                    content = content.Replace("'" + img + "'", "'" + url + "'");
                }
                // Double quotes from the original HTML stay as single quotes in the content that
                // is sent.
                postData.Append("\"content\":" + JsonConvert.ToString(content) + ",");
                postData.Append("\"digest\":" + JsonConvert.ToString(model.Digest) + ",");
                if (model.ShowCoverPic)
                {
                    // show_cover_pic is sent as the string "1" or "0", and this append also closes
                    // the article object.
                    postData.Append("\"show_cover_pic\":\"1\"}");
                }
                else
                {
                    postData.Append("\"show_cover_pic\":\"0\"}");
                }
                needsComma = true;
            }
            postData.Append("]}");
            return postData.ToString();
        }

        /// <summary>
        /// 上传图文消息
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public string UploadArticles(string access_token, string postData)
        {
            string strResult = HttpRequestUtil.PostUrl(string.Format(ApiUrl + "/cgi-bin/media/uploadnews?access_token={0}", access_token), postData);
            LogUtil.Info(typeof(WeChartApiUtil), "UploadArticlesResult:" + strResult);
            // The raw reply is logged before parsing, so it is still on record if media_id is
            // missing and ToString throws.
            return JObject.Parse(strResult)["media_id"].ToString();
        }

        /// <summary>
        /// 获取所有订阅号OpenID
        /// </summary>
        /// <param name="access_token"></param>
        /// <returns></returns>
        public List<string> GetOpenIDs(string access_token)
        {
            List<string> openIdList = new List<string>();
            string next_openid = string.Empty;
            // The first call passes an empty next_openid to start from the beginning. Each call
            // appends one page to openIdList and returns the cursor for the next page.
            next_openid = GetOpenIDs(openIdList, access_token, next_openid);
            // Paging ends when a page reports count 0, which makes the call return an empty
            // string, or when the server's next_openid is empty.
            while (!string.IsNullOrEmpty(next_openid))
            {
                next_openid = GetOpenIDs(openIdList, access_token, next_openid);
            }
            return openIdList;
        }

        /// <summary>
        /// 获取订阅号OpenID
        /// </summary>
        /// <param name="openIdList"></param>
        /// <param name="access_token"></param>
        /// <param name="next_openid"></param>
        /// <returns></returns>
        private string GetOpenIDs(List<string> openIdList, string access_token, string next_openid)
        {
            string result = HttpRequestUtil.RequestUrl(string.Format(ApiUrl + "/cgi-bin/user/get?access_token={0}&next_openid={1}", access_token, string.IsNullOrWhiteSpace(next_openid) ? "" : next_openid));
            JObject job = JObject.Parse(result);
            if (int.Parse(job["count"].ToString()) > 0)
            {
                string openid = "\"openid\":[";
                // The IDs are cut from the raw text, not the parsed JSON: from just past
                // "openid":[ up to the next ], with quotes removed and split on commas. For
                // example, ["a","b"] gives a and b. The search needs no space after the colon.
                int start = result.IndexOf(openid) + openid.Length;
                int end = result.IndexOf("]", start);
                string s_openid = result.Substring(start, end - start).Replace("\"", "");
                openIdList.AddRange(s_openid.Split(','));
                return job["next_openid"].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据上传图文消息返回的media_id生成推送JSON字串
        /// </summary>
        /// <param name="media_id"></param>
        /// <param name="openidList"></param>
        /// <returns></returns>
        public string GenerateArticleJson4Send(string media_id, List<string> openidList)
        {
            StringBuilder model4Send = new StringBuilder();
            model4Send.Append("{\"touser\":[");
            // Each OpenID is wrapped in double quotes and joined with commas; an empty list gives
            // "touser":[].
            model4Send.Append(string.Join(",", openidList.ConvertAll(a => { return "\"" + a + "\""; }).ToArray()));
            model4Send.Append("],");
            model4Send.Append("\"msgtype\":\"mpnews\",");
            // msgtype mpnews, together with the media_id returned by UploadArticles, sends that
            // stored news message to the listed users.
            model4Send.Append("\"mpnews\":{\"media_id\":\"" + media_id + "\"}");
            model4Send.Append("}");
            return model4Send.ToString();
        }

        /// <summary>
        /// 推送图文消息
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public string Send(string access_token, string postData)
        {
            // Returns the raw reply text unparsed, so the caller must read its errcode itself.
            return HttpRequestUtil.PostUrl(string.Format(ApiUrl + "/cgi-bin/message/mass/send?access_token={0}", access_token), postData);
        }
    }
}
