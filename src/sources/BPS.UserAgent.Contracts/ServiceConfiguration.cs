/*
 * Builds the named-pipe WCF endpoint for the IService contract. CreateEndpoint combines the
 * contract description, the binding from CreateBinding and a per-session address from
 * CreateEndpointAddress, so two sides that call these helpers with the same session id get
 * matching settings.
 */
using System;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Globalization;

namespace BPS.UserAgent
{
    /// <summary>Configuration of the client-server communication.</summary>
    public static class ServiceConfiguration
    {
        /// <summary>
        /// Message size, buffer size and string content are each capped at 1024 * 1024 = 1,048,576
        /// bytes. Both timeouts are TimeSpan.MaxValue, and transport security encrypts and signs
        /// the traffic.
        /// </summary>
        public static NetNamedPipeBinding CreateBinding()
        {
            return new NetNamedPipeBinding
            {
                ReaderQuotas = { MaxStringContentLength = 1024 * 1024 },
                MaxReceivedMessageSize = 1024 * 1024,
                MaxBufferSize = 1024 * 1024,
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                Security =
                {
                    Mode = NetNamedPipeSecurityMode.Transport,
                    Transport = { ProtectionLevel = ProtectionLevel.EncryptAndSign }
                }
            };
        }

        public static EndpointAddress CreateEndpointAddress(int sessionId)
        {
            // The session id is appended directly, so session 3 gives the address ending in
            // UserAgentService3. Invariant culture keeps the number formatting independent of the
            // machine's locale.
            return new EndpointAddress(string.Format(CultureInfo.InvariantCulture, "net.pipe://localhost/Vendor/BuildProcessorSystem/UserAgentService{0}", sessionId));
        }

        public static ServiceEndpoint CreateEndpoint(int sessionId, object serviceImplementation)
        {
            // The implementation object is passed to ContractDescription.GetContract along with
            // the IService contract type.
            return new ServiceEndpoint(ContractDescription.GetContract(typeof(Contracts.IService), serviceImplementation), CreateBinding(), CreateEndpointAddress(sessionId));
        }
    }
}
