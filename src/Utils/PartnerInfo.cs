/*
 * Maps the lowercase partner and campaign JSON keys onto two string properties.
 */
using Newtonsoft.Json;

namespace WebCompanionInstaller.Utils
{
    class PartnerInfo
    {
        [JsonProperty("campaign")]
        public string Campaign { get; set; }

        [JsonProperty("partner")]
        public string Partner { get; set; }
    }
}
