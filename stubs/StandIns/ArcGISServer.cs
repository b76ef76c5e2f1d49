// Stand-in for an ArcGIS map or feature service's REST API, answering the two calls that
// ArcGISUtil makes: {service path}/{layerId}/addFeatures and {service path}/{layerId}/query. It
// keeps each layer's features in memory, keyed by the layer's path.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class ArcGISServer : StandInServer
    {
        private readonly Dictionary<string, List<JObject>> layers = new Dictionary<string, List<JObject>>();
        private int lastObjectId;

        public ArcGISServer(int port) : base(port)
        {
        }

        protected override string Handle(HttpListenerRequest request, byte[] body)
        {
            string path = request.Url.AbsolutePath;
            int slash = path.LastIndexOf('/');
            string layerPath = path.Substring(0, slash);
            NameValueCollection form = ParseForm(Encoding.UTF8.GetString(body));
            switch (path.Substring(slash + 1))
            {
                case "addFeatures":
                    return AddFeatures(layerPath, JArray.Parse(form["features"]), form["rollbackOnFailure"] == "true");
                case "query":
                    return Query(layerPath, form["where"] ?? "", form["returnGeometry"] != "false");
            }
            return null;
        }

        /// <summary>
        /// Reads an application/x-www-form-urlencoded body.
        /// </summary>
        private static NameValueCollection ParseForm(string body)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0) continue;
                form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        private List<JObject> Layer(string layerPath)
        {
            List<JObject> layer;
            if (!layers.TryGetValue(layerPath, out layer))
            {
                layer = new List<JObject>();
                layers[layerPath] = layer;
            }
            return layer;
        }

        /// <summary>
        /// Stores each feature that has an attributes object under a new objectId; with
        /// rollbackOnFailure and any failure, stores none and fails them all.
        /// </summary>
        private string AddFeatures(string layerPath, JArray features, bool rollbackOnFailure)
        {
            List<JObject> added = new List<JObject>();
            JArray results = new JArray();
            foreach (JToken feature in features)
            {
                JObject attributes = feature["attributes"] as JObject;
                if (attributes == null)
                {
                    added.Add(null);
                    continue;
                }
                JObject stored = (JObject)feature.DeepClone();
                // The id goes under OBJECTID and counts up across all layers of this server,
                // whereas a real layer numbers its own features in its own object-id field.
                stored["attributes"]["OBJECTID"] = ++lastObjectId;
                added.Add(stored);
            }
            bool rollback = rollbackOnFailure && added.Contains(null);
            foreach (JObject stored in added)
            {
                bool success = stored != null && !rollback;
                if (success) Layer(layerPath).Add(stored);
                results.Add(new JObject { { "objectId", success ? stored["attributes"]["OBJECTID"] : -1 }, { "success", success } });
            }
            return new JObject { { "addResults", results } }.ToString(Formatting.None);
        }

        /// <summary>
        /// The layer's features that the where clause selects: 1=1, or FIELD = number and
        /// FIELD = 'text' terms joined by AND.
        /// </summary>
        private string Query(string layerPath, string where, bool returnGeometry)
        {
            List<Func<JObject, bool>> terms = new List<Func<JObject, bool>>();
            // Any other where clause, such as one with OR, LIKE or comparison operators, gets the
            // 400 reply here, though a real ArcGIS service accepts them.
            foreach (string term in Regex.Split(where.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                if (Regex.IsMatch(term, @"^\s*1\s*=\s*1\s*$")) continue;
                Match m = Regex.Match(term, @"^\s*(\w+)\s*=\s*(?:'([^']*)'|(-?\d+(?:\.\d+)?))\s*$");
                if (!m.Success)
                {
                    return new JObject { { "error", new JObject { { "code", 400 }, { "message", "Unable to complete operation." }, { "details", new JArray("Invalid where clause: " + where) } } } }.ToString(Formatting.None);
                }
                string field = m.Groups[1].Value;
                string text = m.Groups[2].Success ? m.Groups[2].Value : null;
                decimal number = text == null ? decimal.Parse(m.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
                terms.Add(attributes =>
                {
                    JToken value = attributes.GetValue(field, StringComparison.OrdinalIgnoreCase);
                    if (value == null) return false;
                    if (text != null) return value.Type == JTokenType.String && (string)value == text;
                    return (value.Type == JTokenType.Integer || value.Type == JTokenType.Float) && (decimal)value == number;
                });
            }
            JArray features = new JArray();
            foreach (JObject stored in Layer(layerPath))
            {
                JObject attributes = (JObject)stored["attributes"];
                if (!terms.All(t => t(attributes))) continue;
                JObject feature = new JObject { { "attributes", attributes.DeepClone() } };
                if (returnGeometry && stored["geometry"] != null) feature["geometry"] = stored["geometry"].DeepClone();
                features.Add(feature);
            }
            // The reply carries only features, whereas a real query reply also holds fields such
            // as objectIdFieldName, geometryType and spatialReference.
            return new JObject { { "features", features } }.ToString(Formatting.None);
        }
    }
}
