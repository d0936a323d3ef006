/*
 * Hosts an in-memory callback service for one session and drives it through its own client in the
 * same process. Main reads a session number and builds an endpoint for it. On Mono, ForThisRuntime
 * swaps that endpoint's transport. Main then opens a ServiceHost around a single
 * CallbackRepository instance. The client registers two callbacks, queries them, unregisters one
 * twice to show the fault, and calls Stop, whose event lets Main close the host. The repository's
 * dictionary and its Stopped event are the state these calls share.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using BPS.UserAgent.Contracts;

namespace BPS.UserAgent.Example
{
    /// <summary>Keeps the callbacks registered in one user session in memory.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class CallbackRepository : IService
    {
        /// <summary>
        /// Keyed by the generated callback id and holding the whole registration, so QueryCallback
        /// can filter by owner.
        /// </summary>
        private readonly Dictionary<Guid, RegisterCallbackParameters> callbacks = new Dictionary<Guid, RegisterCallbackParameters>();

        /// <summary>Set when a client asks the server to shut down.</summary>
        public ManualResetEvent Stopped { get; } = new ManualResetEvent(false);

        public RegisterCallbackResult RegisterCallback(RegisterCallbackParameters request)
        {
            // A fresh Guid per call, so registering the same parameters twice gives two separate
            // entries, as Main does.
            var callback = new Callback { CallbackId = Guid.NewGuid() };
            callbacks.Add(callback.CallbackId, request);
            return new RegisterCallbackResult { Callback = callback };
        }

        public UnregisterCallbackResult UnregisterCallback(UnregisterCallbackParameters request)
        {
            // Remove returns false for an unknown or already removed id, and that case becomes a
            // Sender fault the client sees as FaultException<ServiceFault>.
            if (!callbacks.Remove(request.CallbackId))
            {
                throw new FaultException<ServiceFault>(new ServiceFault(), new FaultReason(string.Format(CultureInfo.InvariantCulture, "No callback {0} is registered.", request.CallbackId)), new FaultCode("Sender"), ServiceFault.Action);
            }
            return new UnregisterCallbackResult();
        }

        public QueryCallbackResult QueryCallback(QueryCallbackParameters request)
        {
            // Gives an empty array, not null, when the owner has no callbacks, and sends back only
            // the ids.
            return new QueryCallbackResult
            {
                Callbacks = callbacks.Where(pair => pair.Value.OwnerId == request.OwnerId).Select(pair => new Callback { CallbackId = pair.Key }).ToArray()
            };
        }

        public StopResult Stop(StopParameters request)
        {
            // Only signals; closing the host is left to whoever waits on Stopped.
            Stopped.Set();
            return new StopResult();
        }
    }

    /// <summary>Hosts one session's service and calls each of its operations.</summary>
    public static class Program
    {
        /// <summary>
        /// Replacement for the named-pipe transport that Mono's WCF lacks: on Mono the endpoint's
        /// binding goes over TCP to localhost on one fixed port; on .NET Framework it stays as it is.
        /// </summary>
        public static ServiceEndpoint ForThisRuntime(ServiceEndpoint endpoint)
        {
            // Mono is detected by whether the Mono.Runtime type can be loaded.
            if (Type.GetType("Mono.Runtime") == null)
            {
                return endpoint;
            }
            var elements = endpoint.Binding.CreateBindingElements();
            var pipe = elements.Find<NamedPipeTransportBindingElement>();
            // The TCP element takes the pipe element's place in the list, so the other binding
            // elements keep their order, and it copies the pipe's message and buffer size limits.
            elements[elements.IndexOf(pipe)] = new TcpTransportBindingElement
            {
                MaxReceivedMessageSize = pipe.MaxReceivedMessageSize,
                MaxBufferSize = pipe.MaxBufferSize
            };
            endpoint.Binding = new CustomBinding(elements);
            endpoint.Address = new EndpointAddress(new UriBuilder(endpoint.Address.Uri) { Scheme = "net.tcp", Host = "localhost", Port = 8731 }.Uri);
            return endpoint;
        }

        public static void Main(string[] args)
        {
            // Session number comes from the first argument, defaulting to 1; int.Parse throws on
            // text that is not a number.
            var sessionId = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 1;
            var repository = new CallbackRepository();
            // Hosting a ready instance is why CallbackRepository is marked
            // InstanceContextMode.Single.
            var host = new ServiceHost(repository);
            var endpoint = ForThisRuntime(ServiceConfiguration.CreateEndpoint(sessionId, repository));
            host.AddServiceEndpoint(endpoint);
            host.Open();
            Console.WriteLine("Address: {0}", endpoint.Address);

            // The client uses the endpoint's possibly rewritten binding and address, so it reaches
            // the host on either runtime.
            var client = new ChannelFactory<IService>(endpoint.Binding, endpoint.Address).CreateChannel();
            var owner = new QueryCallbackParameters { OwnerId = Guid.NewGuid() };
            var register = new RegisterCallbackParameters { OwnerId = owner.OwnerId, OwnerName = "Example" };
            var first = client.RegisterCallback(register).Callback.CallbackId;
            var second = client.RegisterCallback(register).Callback.CallbackId;
            Console.WriteLine("Registered: {0}, {1}", first, second);
            // Prints 2, since both registrations share one owner.
            Console.WriteLine("Callbacks: {0}", client.QueryCallback(owner).Callbacks.Length);
            var unregister = new UnregisterCallbackParameters { CallbackId = first };
            client.UnregisterCallback(unregister);
            try
            {
                // The same id was removed just above, so this call faults.
                client.UnregisterCallback(unregister);
            }
            catch (FaultException<ServiceFault> fault)
            {
                Console.WriteLine("Fault: {0}", fault.Reason);
            }
            // Prints 1, only the second callback remaining.
            Console.WriteLine("Callbacks: {0}", client.QueryCallback(owner).Callbacks.Length);

            client.Stop(new StopParameters());
            repository.Stopped.WaitOne();
            host.Close();
            Console.WriteLine("Server stopped.");
        }
    }
}
