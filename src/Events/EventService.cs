using System.Diagnostics;
using Newtonsoft.Json;
using WebCompanionInstaller.Utils;

namespace WebCompanionInstaller.Events
{
    /// <summary>
    /// Posts events to the event service. Telemetry never ends a job: a failed send is traced.
    /// </summary>
    internal class EventService
    {
        private static readonly EventService _instance = new EventService();

        internal static EventService Instance
        {
            get { return _instance; }
        }

        internal void SendInstallStateEvent(string eventName, string url, object data)
        {
            SendReport(eventName, url, data);
        }

        /// <summary>
        /// An empty url means the default event address of the environment.
        /// </summary>
        internal static void SendReport(string eventName, string url, object data)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    url = CommunicationUtils.IsPreprod ? StringUtils.StagingEventURL : StringUtils.EventURL;
                }
                RestUtils.SendPostRequest(url, JsonConvert.SerializeObject(new { EventName = eventName, Data = data }));
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(string.Format("Sending event {0} failed: {1}", eventName, ex.Message));
            }
        }
    }
}
