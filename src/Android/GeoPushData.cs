/*
 * Maps a JSON payload with the short keys m, r, ln and lt onto a message, radius and coordinates;
 * FromJson rejects null text and leaves all parsing to Json.NET.
 */
using System;
using Newtonsoft.Json;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class GeoPushData
    {
        [JsonProperty("m")]
        public string Message { get; set; }

        [JsonProperty("r")]
        public double Radius { get; set; }

        [JsonProperty("ln")]
        public double Longitude { get; set; }

        [JsonProperty("lt")]
        public double Latitude { get; set; }

        public static GeoPushData FromJson(string json)
        {
            if (json == null)
                throw new ArgumentNullException("Geo json");

            return JsonConvert.DeserializeObject<GeoPushData>(json);
        }
    }
}
