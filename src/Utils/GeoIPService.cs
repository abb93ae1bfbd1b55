/*
 * Looks up the caller's country from a geo service over HTTP and reduces it to an ISO code, with
 * "US" as the default whenever the lookup fails.
 */
using System;
using System.Diagnostics;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace WebCompanionInstaller.Utils
{
    public class GeoIPService
    {
        /// <summary>
        /// Never returns null: a null response or a null deserialized reply yields a model with
        /// both fields null. Malformed JSON throws out of DeserializeObject to the caller.
        /// </summary>
        private static GeoServiceModel GetGeo()
        {  
            var geo = new GeoServiceModel();
            var response = RestUtils.SendGetRequest("http://geo.example/", null);         
            if (response != null)
            {
                var reply = JsonConvert.DeserializeObject<GeoServiceModel>(response);
                if (reply != null)
                {
                    geo.GeoCountry = reply.GeoCountry;
                    geo.GeoCountryName = reply.GeoCountryName;
                }
            }
            return geo;
        }

        public static string GetCountryISO()
        {
            try
            {
                var geo = GetGeo();
                // A reply without a country falls through to the "US" default, as an exception does.
                if (geo != null && !string.IsNullOrEmpty(geo.GeoCountry))
                {
                    return geo.GeoCountry;
                }
            }
            catch (System.Exception e)
            {
                // failed to get geo    
                Trace.WriteLine("Failed to get geo.." + e);
            }
            return "US"; //set US as default            
        }

    }

    public class GeoServiceModel
    {
        /// <summary>
        /// The reply uses x- prefixed JSON keys, mapped here onto plain property names.
        /// </summary>
        [JsonProperty("x-geocountry")]
        public string GeoCountry { get; set; }
        [JsonProperty("x-geocountryname")]
        public string GeoCountryName { get; set; }
    }
}
