// Stand-in helper: reads one file field out of a multipart/form-data body, for the stand-in
// servers of this program.
using System.Text;
using System.Text.RegularExpressions;

namespace StandIns
{
    public static class Multipart
    {
        // Latin-1 maps each byte to one char and back, so file bytes survive the string search.
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>
        /// The bytes and file name of the part named field, or null when the body has no such part.
        /// </summary>
        public static byte[] ReadFile(string contentType, byte[] body, string field, out string fileName)
        {
            fileName = null;
            Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success) return null;
            string delimiter = "--" + boundary.Groups[1].Value;
            string text = Latin1.GetString(body);
            foreach (string part in text.Split(new[] { delimiter }, System.StringSplitOptions.None))
            {
                int headEnd = part.IndexOf("\r\n\r\n");
                if (headEnd < 0) continue;
                string head = part.Substring(0, headEnd);
                if (!Regex.IsMatch(head, "name=\"" + Regex.Escape(field) + "\"")) continue;
                fileName = Regex.Match(head, "filename=\"([^\"]*)\"").Groups[1].Value;
                // The part ends with the CRLF that comes before the next delimiter.
                string content = part.Substring(headEnd + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                return Latin1.GetBytes(content);
            }
            return null;
        }
    }
}
