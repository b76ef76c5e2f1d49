/*
 * Sends GET, raw-body POST and multipart/form-data upload requests through HttpWebRequest and
 * returns each reply's body as a string. Every public method builds its request and passes any
 * body to WriteBody. Only then does it call ReadResponse, because the request stream must be
 * written and closed before GetResponse sends the request. Network errors are not caught here and
 * reach the caller as exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CommUtility.Utils.HttpUtils
{
    public class HttpRequestUtil
    {
        /// <summary>
        /// GET 请求，返回响应正文。A non-success HTTP status makes GetResponse throw WebException.
        /// </summary>
        public static string RequestUrl(string url)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            return ReadResponse(request);
        }

        /// <summary>
        /// POST 请求，postData 以 UTF-8 原样发送，返回响应正文
        /// </summary>
        public static string PostUrl(string url, string postData)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            WriteBody(request, Encoding.UTF8.GetBytes(postData));
            return ReadResponse(request);
        }

        /// <summary>
        /// 以 multipart/form-data 上传文件，表单字段名为 media，带文件名，返回响应正文
        /// </summary>
        public static string HttpUploadFile(string url, string path)
        {
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            Encoding encoding = Encoding.UTF8;
            // The part header gives the field name media and the file name with its directories
            // stripped. The empty line after Content-Type ends the header, and the raw file bytes
            // follow it.
            byte[] head = encoding.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"media\"; filename=\"" + Path.GetFileName(path) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] file = File.ReadAllBytes(path);
            // The closing delimiter is the boundary with two extra dashes, preceded by the CRLF
            // that ends the file part.
            byte[] tail = encoding.GetBytes("\r\n--" + boundary + "--\r\n");
            // The three pieces are joined into one array so the whole body goes out in a single
            // write.
            byte[] body = new byte[head.Length + file.Length + tail.Length];
            head.CopyTo(body, 0);
            file.CopyTo(body, head.Length);
            tail.CopyTo(body, head.Length + file.Length);
            WriteBody(request, body);
            return ReadResponse(request);
        }

        private static void WriteBody(HttpWebRequest request, byte[] data)
        {
            // Disposing the request stream finishes the body, and ReadResponse's GetResponse comes
            // only after that.
            using (Stream reqSm = request.GetRequestStream())//获取请求流
            {
                reqSm.Write(data, 0, data.Length);//把数据写入请求流
            }
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            string result = null;
            using (HttpWebResponse wr = request.GetResponse() as HttpWebResponse)
            {
                // StreamReader(Stream) decodes as UTF-8 unless the stream starts with another
                // byte-order mark, whatever charset the response header names.
                StreamReader reader = new StreamReader(wr.GetResponseStream());
                result = reader.ReadToEnd();
                reader.Close();
            }
            return result;
        }
    }
}
