/*
 * Carries tracking parameters as a string-keyed dictionary of arbitrary values.
 */
using System.Collections.Generic;

namespace WebCompanionInstaller.Utils
{
    public class TrackingModel
    {
        public Dictionary<string, object> TrackingParameters { get; set; }        
    }
}
