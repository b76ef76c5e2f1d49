/*
 * Calls ArcGIS REST layer endpoints with form-encoded POSTs through WebUtil.PostData and parses
 * the replies with Json.NET. QueryFeatures sends a where clause to a layer's query operation and
 * returns the whole parsed reply. AddFeature posts a JSON array of features to addFeatures and
 * counts the entries reported as successful. Both build the URL as service/layerId/operation.
 */
using System;
using Newtonsoft.Json.Linq;
using CommUtility.Utils.WebUtils;

namespace CommUtility.Utils.GISUtils
{
    public class ArcGISUtil
    {
        public JObject QueryFeatures(string mapServer, string layerId, string whereStr)
        {
            string postUrl = mapServer + "/" + layerId + "/query";
            // The rest of the body asks for every field (outFields=*), with geometry included, in
            // pretty-printed JSON (f=pjson).
            string postData = "where=" + whereStr + "&text=&objectIds=&time=&geometry=&geometryType=esriGeometryEnvelope&inSR=&spatialRel=esriSpatialRelIntersects&relationParam=&outFields=*&returnGeometry=true&maxAllowableOffset=&geometryPrecision=&outSR=&returnIdsOnly=false&returnCountOnly=false&orderByFields=&groupByFieldsForStatistics=&outStatistics=&returnZ=false&returnM=false&gdbVersion=&returnDistinctValues=false&returnTrueCurves=false&resultOffset=&resultRecordCount=&f=pjson";

            string postResult = WebUtil.PostData(postUrl, postData);
            return JObject.Parse(postResult);
        }

        //添加要素集合  支持1000条
        public int AddFeature(string featureServer, string layerId, JArray fs)
        {
            string postUrl = featureServer + "/" + layerId + "/addFeatures";
            string postData = "f=pjson";
            // The features' JSON is URL-encoded, so text such as & or + in it reaches the server.
            postData += ("&features=" + System.Net.WebUtility.UrlEncode(fs.ToString()));
            // rollbackOnFailure=true asks the server to add either all of the features or none of
            // them.
            postData += "&rollbackOnFailure=true";
            
            JObject postResult = JObject.Parse(WebUtil.PostData(postUrl, postData));
            JArray objArray = postResult["addResults"] as JArray;

            int count = 0;
            foreach (var o in objArray)
            {
                // Each addResults entry carries a success flag, compared as text with true
                // regardless of case. The return value is therefore the number of features the
                // server reports as added.
                if (o["success"].ToString().Trim().ToLower() == "true")
                {
                    count++;
                }
            }
            return count;
        }
    }
}
