/*
 * Tears down an event provider. Release takes the provider's lock and unadvises every recorded
 * sink helper by its cookie. It then releases the connection point and nulls both of the
 * provider's fields through ref, so a later call returns at once. Each provider's Finalize passes
 * its own fields plus a selector that reads the cookie from its helper type.
 */
#pragma warning disable CS0465 // Finalize() is the teardown that Dispose() calls, not a destructor.

namespace BTSTACKSERVERLib
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    // Dispose() of each provider calls Finalize(): unadvise every sink still advised and release the
    // connection point, as remove_X does for the last sink. Teardown lets no exception out.
    internal static class EventProviderTeardown
    {
        internal static void Release<TSinkHelper>(object provider, ref IConnectionPoint connectionPoint, ref ArrayList sinkHelpers, Func<TSinkHelper, int> cookieOf)
        {
            // The lock is the provider object itself, so teardown cannot interleave with other
            // code that locks the same provider.
            Monitor.Enter(provider);
            try
            {
                // A null connection point means nothing was ever advised or teardown already ran,
                // so a second Dispose does nothing.
                if (connectionPoint == null)
                {
                    return;
                }
                foreach (TSinkHelper helper in sinkHelpers)
                {
                    // Each Unadvise has its own try, so one stale cookie does not stop the
                    // remaining sinks from being unadvised.
                    try
                    {
                        connectionPoint.Unadvise(cookieOf(helper));
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    // ReleaseComObject throws ArgumentException for a managed object such as
                    // ConnectionPointContainer's connection point; the catch lets teardown go on
                    // to clear the fields.
                    Marshal.ReleaseComObject(connectionPoint);
                }
                catch (Exception)
                {
                }
                connectionPoint = null;
                sinkHelpers = null;
            }
            finally
            {
                Monitor.Exit(provider);
            }
        }
    }

    internal sealed partial class _IBTGAPEvents_EventProvider
    {
        private void Finalize()
        {
            // The lambda supplies the cookie that the connection point returned from Advise for
            // this helper.
            EventProviderTeardown.Release<_IBTGAPEvents_SinkHelper>(this, ref this.m_ConnectionPoint, ref this.m_aEventSinkHelpers, helper => helper.m_dwCookie);
        }
    }

    internal sealed partial class _IBTMApiEvents_EventProvider
    {
        private void Finalize()
        {
            EventProviderTeardown.Release<_IBTMApiEvents_SinkHelper>(this, ref this.m_ConnectionPoint, ref this.m_aEventSinkHelpers, helper => helper.m_dwCookie);
        }
    }

    internal sealed partial class _IBTDUNApiEvents_EventProvider
    {
        private void Finalize()
        {
            EventProviderTeardown.Release<_IBTDUNApiEvents_SinkHelper>(this, ref this.m_ConnectionPoint, ref this.m_aEventSinkHelpers, helper => helper.m_dwCookie);
        }
    }
}
