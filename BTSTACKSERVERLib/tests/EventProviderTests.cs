/*
 * Checks that event providers deliver server callbacks to managed handlers. Each test gets
 * providers from a ConnectionPointContainer, adds handlers that append a formatted line to
 * m_Received, raises events through Raise, and compares the collected lines. Raise calls the
 * method on each sink advised at that moment, so the assertions prove both that handlers run and
 * which sinks remain after remove_ or Dispose.
 */
namespace BTSTACKSERVERLib.Tests
{
    using System;
    using System.Collections.Generic;
    using BtStackServerStub;
    using Xunit;

    public class EventProviderTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty container
        /// and an empty list.
        /// </summary>
        private readonly ConnectionPointContainer m_Server = new ConnectionPointContainer();
        private readonly List<string> m_Received = new List<string>();

        [Fact]
        public void GapEventsReachTheirHandlersWithTheirArguments()
        {
            _IBTGAPEvents_Event gapEvents = this.m_Server.GetEvents<_IBTGAPEvents_Event>();
            gapEvents.add_DiscoveryEvent((qual, flags, eventCode) => this.m_Received.Add($"discovery {qual} {flags} {eventCode}"));
            gapEvents.add_DeviceFound((qual, properties, services, eventCode) => this.m_Received.Add($"found {qual} {properties} {services} {eventCode}"));
            gapEvents.add_DeviceLost(qual => this.m_Received.Add($"lost {qual}"));
            gapEvents.add_DeviceFoundNoFilters((qual, properties, services, eventCode) => this.m_Received.Add($"unfiltered {qual} {properties} {services} {eventCode}"));
            gapEvents.add_InquiryComplete((resultCode, quantity) => this.m_Received.Add($"complete {resultCode} {quantity}"));
            gapEvents.add_LocalServiceStateChange(qual => this.m_Received.Add($"service {qual}"));

            // Raise is synchronous, so each line is in m_Received before the next event is raised.
            this.m_Server.Raise<_IBTGAPEvents>(sink => sink.DiscoveryEvent("a", 1, 2));
            this.m_Server.Raise<_IBTGAPEvents>(sink => sink.DeviceFound("b", "p", "s", 3));
            this.m_Server.Raise<_IBTGAPEvents>(sink => sink.DeviceLost("c"));
            this.m_Server.Raise<_IBTGAPEvents>(sink => sink.DeviceFoundNoFilters("d", "p", "s", 4));
            this.m_Server.Raise<_IBTGAPEvents>(sink => sink.InquiryComplete(5, 6));
            this.m_Server.Raise<_IBTGAPEvents>(sink => sink.LocalServiceStateChange("e"));

            // The expected order is the raise order, and each line carries the exact arguments
            // passed, e.g. DeviceFound("b", "p", "s", 3) gives "found b p s 3".
            Assert.Equal(new[] { "discovery a 1 2", "found b p s 3", "lost c", "unfiltered d p s 4", "complete 5 6", "service e" }, this.m_Received);
        }

        [Fact]
        public void RemovingOneOfTwoHandlersUnadvisesOnlyItsSink()
        {
            _IBTGAPEvents_Event gapEvents = this.m_Server.GetEvents<_IBTGAPEvents_Event>();
            _IBTGAPEvents_DeviceLostEventHandler first = qual => this.m_Received.Add($"first {qual}");
            _IBTGAPEvents_DeviceLostEventHandler second = qual => this.m_Received.Add($"second {qual}");
            gapEvents.add_DeviceLost(first);
            gapEvents.add_DeviceLost(second);

            // Only first's sink is unadvised, so the next DeviceLost reaches second alone.
            gapEvents.remove_DeviceLost(first);
            this.m_Server.Raise<_IBTGAPEvents>(sink => sink.DeviceLost("x"));

            // Sinks lists what is advised now; one entry shows that remove_ did not unadvise
            // second's sink as well.
            Assert.Single(this.m_Server.Sinks<_IBTGAPEvents>());
            Assert.Equal(new[] { "second x" }, this.m_Received);
        }

        [Fact]
        public void MApiEventsReachTheirHandlers()
        {
            _IBTMApiEvents_Event mapiEvents = this.m_Server.GetEvents<_IBTMApiEvents_Event>();
            mapiEvents.add_DeviceReset(deviceReference => this.m_Received.Add($"reset {deviceReference}"));
            mapiEvents.add_ConfigurationReset(() => this.m_Received.Add("configuration reset"));
            mapiEvents.add_DeviceStatus((deviceReference, status) => this.m_Received.Add($"status {deviceReference} {status}"));

            this.m_Server.Raise<_IBTMApiEvents>(sink => sink.DeviceReset(7));
            this.m_Server.Raise<_IBTMApiEvents>(sink => sink.ConfigurationReset());
            this.m_Server.Raise<_IBTMApiEvents>(sink => sink.DeviceStatus(8, 9));

            Assert.Equal(new[] { "reset 7", "configuration reset", "status 8 9" }, this.m_Received);
        }

        [Fact]
        public void DunStateChangeReachesItsHandler()
        {
            _IBTDUNApiEvents_Event dunEvents = this.m_Server.GetEvents<_IBTDUNApiEvents_Event>();
            dunEvents.add_StateChange((dialer, raDevice, portDevice, dunDeviceAPI, fromState, status) => this.m_Received.Add($"{dialer} {raDevice} {portDevice} {dunDeviceAPI} {fromState} {status}"));

            // 3u is needed because status is uint; fromState 2 fits the short parameter.
            this.m_Server.Raise<_IBTDUNApiEvents>(sink => sink.StateChange("dialer", "ra", "port", "api", 2, 3u));

            Assert.Equal(new[] { "dialer ra port api 2 3" }, this.m_Received);
        }

        [Fact]
        public void DisposeUnadvisesEverySink()
        {
            _IBTGAPEvents_Event gapEvents = this.m_Server.GetEvents<_IBTGAPEvents_Event>();
            gapEvents.add_DeviceLost(qual => this.m_Received.Add($"lost {qual}"));
            gapEvents.add_InquiryComplete((resultCode, quantity) => this.m_Received.Add("complete"));

            ((IDisposable) gapEvents).Dispose();
            // Raised after Dispose to show that no handler is reached any more.
            this.m_Server.Raise<_IBTGAPEvents>(sink => sink.DeviceLost("x"));

            // Both sinks, from two different add_ methods, are gone, so teardown unadvised every
            // helper and not just the last one.
            Assert.Empty(this.m_Server.Sinks<_IBTGAPEvents>());
            Assert.Empty(this.m_Received);
        }
    }
}
