/*
 * Defines the WCF data and service contracts for a callback registry: a caller registers a
 * callback that names an assembly, a type and a method, and receives a Callback carrying its id.
 * That id is later used to unregister the callback, while an owner id is used to query callbacks.
 * Each operation takes one parameters object and returns one result object. RegisterCallback,
 * UnregisterCallback and QueryCallback declare ServiceFault as their fault contract, using its
 * Action constant as the fault action; Stop declares no fault contract.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace BPS.UserAgent.Contracts
{
    /// <summary>Fault message.</summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public class ServiceFault
    {
        /// <summary>Fault action URI.</summary>
        public const string Action = "http://www.vendor.example/BuildProcessorSystem/UserAgentService/ServiceFault";
    }

    /// <summary>
    /// StopResult and StopParameters have no members, but Stop still takes and returns a data
    /// contract object, so these empty types are serialized as empty elements.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class StopResult
    { }

    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class StopParameters
    { }

    /// <summary>Queries previously registered callbacks.</summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class QueryCallbackParameters
    {
        /// <summary>
        /// Required: deserialization fails if the OwnerId element is absent from the message.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid OwnerId { get; set; }
    }

    /// <summary>Result of a query for callbacks.</summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class QueryCallbackResult
    {
        /// <summary>
        /// The element must be present, though DataContractSerializer can still write a null array
        /// as a nil element.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Callback[] Callbacks { get; set; }
    }

    /// <summary>Registers a callback function.</summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class RegisterCallbackParameters
    {
        [DataMember(IsRequired = true)]
        public Guid OwnerId { get; set; }

        [DataMember(IsRequired = true)]
        public string OwnerName { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, Guid.Empty is not written, so the receiver cannot tell an
        /// explicit empty QueueId from an omitted one.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Guid QueueId { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Guid JobId { get; set; }

        /// <summary>
        /// False is the default and is not sent; only true values of this flag and ExecuteOnce
        /// appear on the wire.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool ExecuteOnJobCompletion { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool ExecuteOnce { get; set; }

        /// <summary>
        /// This path, together with CalleeTypeFullName and CalleeMethodFullName, identifies the
        /// code to call. All three strings are required.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string CalleeAssemblyFullPath { get; set; }

        [DataMember(IsRequired = true)]
        public string CalleeTypeFullName { get; set; }

        [DataMember(IsRequired = true)]
        public string CalleeMethodFullName { get; set; }

        /// <summary>
        /// A null array is omitted from the message because of EmitDefaultValue false.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public byte[] SerializedUserData { get; set; }
    }

    /// <summary>Result of a call to RegisterCallback.</summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class RegisterCallbackResult
    {
        [DataMember(IsRequired = true)]
        public Callback Callback { get; set; }
    }

    /// <summary>Callback function instance.</summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class Callback
    {
        /// <summary>
        /// This id is the handle a caller passes back in UnregisterCallbackParameters.CallbackId.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid CallbackId { get; set; }
    }

    /// <summary>Removes a registered callback function.</summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class UnregisterCallbackParameters
    {
        [DataMember(IsRequired = true)]
        public Guid CallbackId { get; set; }
    }

    /// <summary>Result of the call to UnregisterCallback.</summary>
    [DataContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public sealed class UnregisterCallbackResult
    { }

    /// <summary>Set of services provided by the callback repository.</summary>
    [ServiceContract(Namespace = "http://www.vendor.example/BuildProcessorSystem/UserAgentService")]
    public interface IService
    {
        /// <summary>Registers a callback.</summary>
        [OperationContract, FaultContract(typeof(ServiceFault), Action = ServiceFault.Action)]
        RegisterCallbackResult RegisterCallback(RegisterCallbackParameters request);

        /// <summary>Unregisters a callback.</summary>
        [OperationContract, FaultContract(typeof(ServiceFault), Action = ServiceFault.Action)]
        UnregisterCallbackResult UnregisterCallback(UnregisterCallbackParameters request);

        /// <summary>Queries the registered callbacks.</summary>
        [OperationContract, FaultContract(typeof(ServiceFault), Action = ServiceFault.Action)]
        QueryCallbackResult QueryCallback(QueryCallbackParameters request);

        /// <summary>Shuts down the server.</summary>
        [OperationContract]
        StopResult Stop(StopParameters request);
    }
}
