#pragma warning disable CS0465 // Finalize() is the teardown that Dispose() calls, not a destructor.

namespace BTSTACKSERVERLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    // Dispose() of each provider calls Finalize(): unadvise every sink still advised and release the
    // connection point, as remove_X does for the last sink. Teardown lets no exception out.
    internal static class EventProviderTeardown
    {
        internal static void Release(IConnectionPoint connectionPoint, IEnumerable<int> cookies)
        {
            foreach (int cookie in cookies)
            {
                try
                {
                    connectionPoint.Unadvise(cookie);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                Marshal.ReleaseComObject(connectionPoint);
            }
            catch (Exception)
            {
            }
        }
    }

    internal sealed partial class _IBTGAPEvents_EventProvider
    {
        private void Finalize()
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint != null)
                {
                    EventProviderTeardown.Release(this.m_ConnectionPoint, this.m_aEventSinkHelpers.Cast<_IBTGAPEvents_SinkHelper>().Select(helper => helper.m_dwCookie).ToList());
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }

    internal sealed partial class _IBTMApiEvents_EventProvider
    {
        private void Finalize()
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint != null)
                {
                    EventProviderTeardown.Release(this.m_ConnectionPoint, this.m_aEventSinkHelpers.Cast<_IBTMApiEvents_SinkHelper>().Select(helper => helper.m_dwCookie).ToList());
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }

    internal sealed partial class _IBTDUNApiEvents_EventProvider
    {
        private void Finalize()
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint != null)
                {
                    EventProviderTeardown.Release(this.m_ConnectionPoint, this.m_aEventSinkHelpers.Cast<_IBTDUNApiEvents_SinkHelper>().Select(helper => helper.m_dwCookie).ToList());
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
