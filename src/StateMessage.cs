/*
 * Wraps a single WCF Message in a public field that starts out null.
 */
using System.ServiceModel.Channels;

namespace WebCompanionInstaller
{
    internal class StateMessage
    {
        public Message Message;
    }
}
