// Stand-in for the Bluetooth stack's COM server (not the real server, which needs the stack and COM).
// It is a connection point container with one connection point per IID, raises an event on every
// sink advised for a source interface, and does the runtime's part for a COM object's events:
// it creates the event provider that [ComEventInterface] names, with itself as the container.
namespace BtStackServerStub
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public sealed class ConnectionPointContainer : IConnectionPointContainer
    {
        private readonly Dictionary<Guid, ConnectionPoint> m_ConnectionPoints = new Dictionary<Guid, ConnectionPoint>();
        private readonly Dictionary<Type, object> m_EventProviders = new Dictionary<Type, object>();

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (!this.m_ConnectionPoints.TryGetValue(riid, out ConnectionPoint connectionPoint))
            {
                connectionPoint = new ConnectionPoint();
                this.m_ConnectionPoints.Add(riid, connectionPoint);
            }
            ppCP = connectionPoint;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        // The event provider for an _Event interface, created once per interface as the runtime does.
        public TEvents GetEvents<TEvents>()
        {
            if (!this.m_EventProviders.TryGetValue(typeof(TEvents), out object provider))
            {
                ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute) Attribute.GetCustomAttribute(typeof(TEvents), typeof(ComEventInterfaceAttribute));
                provider = Activator.CreateInstance(attribute.EventProvider, this);
                this.m_EventProviders.Add(typeof(TEvents), provider);
            }
            return (TEvents) provider;
        }

        // The sinks advised now on the connection point of a source interface.
        public IList<TSink> Sinks<TSink>()
        {
            Guid iid = typeof(TSink).GUID;
            this.FindConnectionPoint(ref iid, out IConnectionPoint connectionPoint);
            return ((ConnectionPoint) connectionPoint).m_Sinks.Values.Cast<TSink>().ToList();
        }

        public void Raise<TSink>(Action<TSink> raiseEvent)
        {
            foreach (TSink sink in this.Sinks<TSink>())
            {
                raiseEvent(sink);
            }
        }

        private sealed class ConnectionPoint : IConnectionPoint
        {
            internal readonly Dictionary<int, object> m_Sinks = new Dictionary<int, object>();
            private int m_NextCookie = 1;

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                pdwCookie = this.m_NextCookie++;
                this.m_Sinks.Add(pdwCookie, pUnkSink);
            }

            public void Unadvise(int dwCookie)
            {
                this.m_Sinks.Remove(dwCookie);
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                throw new NotImplementedException();
            }

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                throw new NotImplementedException();
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotImplementedException();
            }
        }
    }
}
