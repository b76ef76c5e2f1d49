using System;
using CommUtility.Utils.GISUtils;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace CommUtility.Tests
{
    public class ArcGISUtilTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own server on a free
        /// port, and Dispose stops it.
        /// </summary>
        private readonly ArcGISServer server = new ArcGISServer(FreePort.Next());
        private readonly ArcGISUtil util = new ArcGISUtil();
        private readonly string service;

        public ArcGISUtilTests()
        {
            server.Start();
            service = server.BaseUrl + "/arcgis/rest/services/City/FeatureServer";
        }

        public void Dispose()
        {
            server.Stop();
        }

        private static JObject Feature(string name, int people)
        {
            return new JObject
            {
                { "attributes", new JObject { { "NAME", name }, { "PEOPLE", people } } },
                { "geometry", new JObject { { "x", people }, { "y", 1 } } }
            };
        }

        [Fact]
        public void AddedFeaturesAreQueriedBack()
        {
            // "Rome & Co+" holds & and +, which would split a form field or turn into a space
            // unless AddFeature encodes them. The query below checks that the name comes back
            // intact.
            Assert.Equal(3, util.AddFeature(service, "0", new JArray(Feature("Oslo", 7), Feature("Lima", 9), Feature("Rome & Co+", 7))));

            // The where clause is passed in already percent-escaped. "1%3D1" below is 1=1.
            JObject result = util.QueryFeatures(service, "0", Uri.EscapeDataString("PEOPLE = 7 AND NAME = 'Rome & Co+'"));

            JArray features = (JArray)result["features"];
            Assert.Single(features);
            Assert.Equal("Rome & Co+", (string)features[0]["attributes"]["NAME"]);
            Assert.Equal(7, (int)features[0]["geometry"]["x"]);
            Assert.Equal(3, ((JArray)util.QueryFeatures(service, "0", "1%3D1")["features"]).Count);
        }

        [Fact]
        public void FeatureWithoutAttributesRollsBackTheAdd()
        {
            JArray features = new JArray(Feature("Oslo", 7), new JObject { { "geometry", new JObject { { "x", 1 } } } });

            // The expected 0 relies on AddFeature sending rollbackOnFailure=true. The feature
            // without attributes then keeps Oslo from being stored too.
            Assert.Equal(0, util.AddFeature(service, "1", features));
            Assert.Empty((JArray)util.QueryFeatures(service, "1", "1%3D1")["features"]);
        }
    }
}
