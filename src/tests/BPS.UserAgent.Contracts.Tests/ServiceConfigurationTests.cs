/*
 * Checks that each session number yields a distinct address, and runs every service operation
 * against a real host for session 7. The endpoint passes through ForThisRuntime, so the same test
 * runs over named pipes or over TCP on Mono.
 */
using System;
using System.ServiceModel;
using BPS.UserAgent.Contracts;
using BPS.UserAgent.Example;
using Xunit;

namespace BPS.UserAgent.Tests
{
    public class ServiceConfigurationTests
    {
        [Fact]
        public void EachSessionHasItsOwnAddress()
        {
            // The session number is appended to the end of the address path.
            Assert.Equal(new Uri("net.pipe://localhost/Vendor/BuildProcessorSystem/UserAgentService5"), ServiceConfiguration.CreateEndpointAddress(5).Uri);
            Assert.NotEqual(ServiceConfiguration.CreateEndpointAddress(5), ServiceConfiguration.CreateEndpointAddress(6));
        }

        [Fact]
        public void HostedSessionServesEveryOperation()
        {
            var repository = new CallbackRepository();
            var host = new ServiceHost(repository);
            var endpoint = Program.ForThisRuntime(ServiceConfiguration.CreateEndpoint(7, repository));
            host.AddServiceEndpoint(endpoint);
            try
            {
                host.Open();
                var client = new ChannelFactory<IService>(endpoint.Binding, endpoint.Address).CreateChannel();
                var owner = new QueryCallbackParameters { OwnerId = Guid.NewGuid() };
                var id = client.RegisterCallback(new RegisterCallbackParameters { OwnerId = owner.OwnerId, OwnerName = "Test" }).Callback.CallbackId;
                Assert.Equal(id, Assert.Single(client.QueryCallback(owner).Callbacks).CallbackId);

                var unregister = new UnregisterCallbackParameters { CallbackId = id };
                client.UnregisterCallback(unregister);
                // Unregistering the same id a second time must fault.
                Assert.Throws<FaultException<ServiceFault>>(() => client.UnregisterCallback(unregister));
                Assert.Empty(client.QueryCallback(owner).Callbacks);

                client.Stop(new StopParameters());
                // A bounded wait, so a missing signal fails the test instead of hanging it.
                Assert.True(repository.Stopped.WaitOne(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Runs even when an assertion throws, so the host does not stay open.
                host.Close();
            }
        }
    }
}
