/*
 * Turns COM connection-point events from the server objects into calls on .NET delegates. The
 * first add_ call on a provider looks up the connection point for its event interface on the
 * container, which the provider reaches through a weak reference. Each add_ call then creates a
 * sink helper carrying that one handler, advises it and keeps it in a list together with its
 * cookie. Each remove_ call finds the first helper holding an equal delegate and unadvises it by
 * cookie. When that helper was the last one, it releases the connection point, so a later add_
 * starts over. All add and remove calls on one provider lock the provider itself, because the
 * helper list and connection point are shared by every event of that interface.
 */
namespace BTSTACKSERVERLib
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    /// <summary>
    /// ClassInterfaceType.None lets COM see this helper only through the _IBTGAPEvents interface it
    /// implements, and FHidden keeps it out of type-library browsing; ComVisible is needed so the
    /// connection point can call it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(true)]
    public sealed class _IBTGAPEvents_SinkHelper : _IBTGAPEvents
    {
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise; remove_ methods pass it to Unadvise, so it
        /// must be stored before the helper goes into the provider's list.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Each helper has exactly one of these six delegates set, by the add_ method that created
        /// it; the other five stay null for its whole life.
        /// </summary>
        public _IBTGAPEvents_DiscoveryEventEventHandler m_DiscoveryEventDelegate;
        public _IBTGAPEvents_DeviceFoundEventHandler m_DeviceFoundDelegate;
        public _IBTGAPEvents_DeviceLostEventHandler m_DeviceLostDelegate;
        public _IBTGAPEvents_DeviceFoundNoFiltersEventHandler m_DeviceFoundNoFiltersDelegate;
        public _IBTGAPEvents_InquiryCompleteEventHandler m_InquiryCompleteDelegate;
        public _IBTGAPEvents_LocalServiceStateChangeEventHandler m_LocalServiceStateChangeDelegate;

        public void DiscoveryEvent(object qual, short flags, int eventCode)
        {
            // The null check makes a helper created for another event ignore this call, so every
            // advised helper can receive every method without running the wrong handler.
            if (this.m_DiscoveryEventDelegate != null)
            {
                this.m_DiscoveryEventDelegate(qual, flags, eventCode);
            }
        }
        
        /// <summary>
        /// Arguments are passed through as received; this method does not inspect or convert the
        /// object parameters.
        /// </summary>
        public void DeviceFound(object objQual, object objProperties, object objServices, int eventCode)
        {
            if (this.m_DeviceFoundDelegate != null)
            {
                this.m_DeviceFoundDelegate(objQual, objProperties, objServices, eventCode);
            }
        }
        
        /// <summary>
        /// Forwards only the object argument; a helper without a DeviceLost handler does nothing
        /// here.
        /// </summary>
        public void DeviceLost(object objQual)
        {
            if (this.m_DeviceLostDelegate != null)
            {
                this.m_DeviceLostDelegate(objQual);
            }
        }

        /// <summary>
        /// Same signature as DeviceFound but routed to its own delegate, so a handler added for
        /// DeviceFound never runs for this call.
        /// </summary>
        public void DeviceFoundNoFilters(object objQual, object objProperties, object objServices, int eventCode)
        {
            if (this.m_DeviceFoundNoFiltersDelegate != null)
            {
                this.m_DeviceFoundNoFiltersDelegate(objQual, objProperties, objServices, eventCode);
            }
        }
        
        /// <summary>
        /// resultCode and the short count arrive from the caller unchanged and go straight to the
        /// handler.
        /// </summary>
        public void InquiryComplete(int resultCode, short quantityFoundSoFar)
        {
            if (this.m_InquiryCompleteDelegate != null)
            {
                this.m_InquiryCompleteDelegate(resultCode, quantityFoundSoFar);
            }
        }
        
        /// <summary>
        /// Does nothing unless this helper was created by add_LocalServiceStateChange.
        /// </summary>
        public void LocalServiceStateChange(object qual)
        {
            if (this.m_LocalServiceStateChangeDelegate != null)
            {
                this.m_LocalServiceStateChangeDelegate(qual);
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can create helpers; the explicit resets match
        /// the field defaults and leave the cookie at 0 until Advise fills it.
        /// </summary>
        internal _IBTGAPEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_DiscoveryEventDelegate = null;
            this.m_DeviceFoundDelegate = null;
            this.m_DeviceLostDelegate = null;
            this.m_DeviceFoundNoFiltersDelegate = null;
            this.m_InquiryCompleteDelegate = null;
            this.m_LocalServiceStateChangeDelegate = null;
        }
    }

    /// <summary>
    /// Same forwarding pattern as the _IBTGAPEvents helper, for the three _IBTMApiEvents methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(true)]
    public sealed class _IBTMApiEvents_SinkHelper : _IBTMApiEvents
    {
        /// <summary>
        /// Filled from Advise by the _IBTMApiEvents provider and used by its remove_ methods to
        /// unadvise this helper.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// At most one of the three delegates below is non-null in a helper created by the
        /// provider.
        /// </summary>
        public _IBTMApiEvents_DeviceResetEventHandler m_DeviceResetDelegate;
        public _IBTMApiEvents_ConfigurationResetEventHandler m_ConfigurationResetDelegate;
        public _IBTMApiEvents_DeviceStatusEventHandler m_DeviceStatusDelegate;

        /// <summary>
        /// deviceReference is passed to the handler unchanged; no handler means the call is
        /// dropped.
        /// </summary>
        public void DeviceReset(int deviceReference)
        {
            if (this.m_DeviceResetDelegate != null)
            {
                this.m_DeviceResetDelegate(deviceReference);
            }
        }
        
        /// <summary>
        /// Takes no arguments, so the handler only learns that the event happened.
        /// </summary>
        public void ConfigurationReset()
        {
            if (this.m_ConfigurationResetDelegate != null)
            {
                this.m_ConfigurationResetDelegate();
            }
        }

        /// <summary>
        /// Both ints are forwarded unchanged; their meaning is up to the handler.
        /// </summary>
        public void DeviceStatus(int deviceReference, int status)
        {
            if (this.m_DeviceStatusDelegate != null)
            {
                this.m_DeviceStatusDelegate(deviceReference, status);
            }
        }

        /// <summary>
        /// Starts with no handler and cookie 0; the provider fills both right after creation.
        /// </summary>
        internal _IBTMApiEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_DeviceResetDelegate = null;
            this.m_ConfigurationResetDelegate = null;
            this.m_DeviceStatusDelegate = null;
        }
    }

    /// <summary>
    /// Helper for _IBTDUNApiEvents, which has a single method, so any helper with a handler
    /// forwards every call it receives.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public sealed class _IBTDUNApiEvents_SinkHelper : _IBTDUNApiEvents
    {
        public int m_dwCookie;
        /// <summary>
        /// The only handler this helper can carry.
        /// </summary>
        public _IBTDUNApiEvents_StateChangeEventHandler m_StateChangeDelegate;

        
        /// <summary>
        /// All six arguments, including the short fromState and the uint status, reach the handler
        /// unchanged.
        /// </summary>
        public void StateChange(object dialer, object raDevice, object portDevice, object dunDeviceAPI, short fromState, uint status)
        {
            if (this.m_StateChangeDelegate != null)
            {
                this.m_StateChangeDelegate(dialer, raDevice, portDevice, dunDeviceAPI, fromState, status);
            }
        }

        internal _IBTDUNApiEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_StateChangeDelegate = null;
        }
    }

    /// <summary>
    /// Helper for _IBTFaxApiEvents; its StateChange has the same parameters as the DUN helper's,
    /// including the dunDeviceAPI name.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public sealed class _IBTFaxApiEvents_SinkHelper : _IBTFaxApiEvents
    {
        public int m_dwCookie;
        /// <summary>
        /// Holds the single handler for _IBTFaxApiEvents.StateChange, or null.
        /// </summary>
        public _IBTFaxApiEvents_StateChangeEventHandler m_StateChangeDelegate;


        
        /// <summary>
        /// Without a handler the call is silently dropped.
        /// </summary>
        public void StateChange(object dialer, object raDevice, object portDevice, object dunDeviceAPI, short fromState, uint status)
        {
            if (this.m_StateChangeDelegate != null)
            {
                this.m_StateChangeDelegate(dialer, raDevice, portDevice, dunDeviceAPI, fromState, status);
            }
        }

        /// <summary>
        /// Leaves the helper with no handler and a zero cookie until its creator sets them.
        /// </summary>
        internal _IBTFaxApiEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_StateChangeDelegate = null;
        }
    }

    internal sealed partial class _IBTGAPEvents_EventProvider : _IBTGAPEvents_Event, IDisposable
    {
        /// <summary>
        /// Weak, non-resurrection-tracking reference, so this provider does not keep the container
        /// alive; Init reads Target and therefore needs the container to still exist at the first
        /// add_.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// One entry per successful add_ across all six events; null before the first add_ and
        /// again after the last helper is removed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Null until the first add_ and reset to null when the list empties; add_ methods test it
        /// to decide whether Init must run.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Runs only under the provider lock and only while m_ConnectionPoint is null, so it never
        /// replaces a live connection point.
        /// </summary>
        private void Init()
        {
            // The interface type's GUID is the IID that FindConnectionPoint looks up; the result
            // is written straight into m_ConnectionPoint.
            Guid guid = typeof(_IBTGAPEvents).GUID;
            ((IConnectionPointContainer) this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out this.m_ConnectionPoint);
            // A fresh list is created on each Init, so helpers from an earlier, fully removed
            // round are not carried over.
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public void add_DiscoveryEvent(_IBTGAPEvents_DiscoveryEventEventHandler value)
        {
            // Locking the provider instance serializes every add_ and remove_ for all six events,
            // which share the list and connection point.
            Monitor.Enter(this);
            try
            {
                // True on the first subscription and again after a remove_ released the connection
                // point.
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                // A new helper is made even for a handler that is already subscribed: adding H
                // twice advises two sinks, and H runs twice per event.
                _IBTGAPEvents_SinkHelper helper = new _IBTGAPEvents_SinkHelper();
                int pdwCookie = 0;
                // Advise comes before the helper is stored; if it throws, the list is unchanged
                // and the finally still releases the lock.
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                // The delegate is set after Advise, so a DiscoveryEvent arriving in between finds
                // a null delegate and is dropped.
                helper.m_DiscoveryEventDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_DiscoveryEvent(_IBTGAPEvents_DiscoveryEventEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                // A null list means nothing is subscribed, so removing then is a no-op, as is
                // removing a handler that was never added.
                if (this.m_aEventSinkHelpers != null)
                {
                    // count is taken before any removal, and the loop breaks right after RemoveAt,
                    // so the stale count is never used to index the shrunken list.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTGAPEvents_SinkHelper helper = (_IBTGAPEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Delegate.Equals matches on delegate type, targets and methods, and
                            // only the first match is removed; if H was added twice, one remove
                            // leaves one subscription.
                            if ((helper.m_DiscoveryEventDelegate != null) && helper.m_DiscoveryEventDelegate.Equals(value))
                            {
                                // The helper leaves the list before Unadvise; if Unadvise throws,
                                // the helper is already out of the list.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // count is the size before removal, so count <= 1 means the list
                                // is now empty. For example, with 3 helpers count is 3 and the
                                // connection point stays, and with 1 helper count is 1 and it is
                                // released.
                                if (count <= 1)
                                {
                                    // Releases the runtime wrapper's reference to the connection
                                    // point; nulling both fields makes the next add_ run Init
                                    // again.
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Same path as add_DiscoveryEvent; this helper carries only m_DeviceFoundDelegate, so it
        /// forwards DeviceFound and ignores the other five calls.
        /// </summary>
        public void add_DeviceFound(_IBTGAPEvents_DeviceFoundEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTGAPEvents_SinkHelper helper = new _IBTGAPEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_DeviceFoundDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Only helpers created by add_DeviceFound have this field set, so helpers for other events
        /// are skipped.
        /// </summary>
        public void remove_DeviceFound(_IBTGAPEvents_DeviceFoundEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTGAPEvents_SinkHelper helper = (_IBTGAPEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Example: the list holds [DiscoveryEvent A, DeviceFound B, DeviceLost
                            // C] and B is removed. Index 0 has a null field and is skipped, index
                            // 1 matches and is removed, and count 3 keeps the connection point for
                            // A and C.
                            if ((helper.m_DeviceFoundDelegate != null) && helper.m_DeviceFoundDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The handler is attached to the helper's m_DeviceLostDelegate only after Advise has
        /// returned a cookie.
        /// </summary>
        public void add_DeviceLost(_IBTGAPEvents_DeviceLostEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTGAPEvents_SinkHelper helper = new _IBTGAPEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_DeviceLostDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Scans from index 0, so with duplicates the earliest-added matching subscription is the
        /// one removed.
        /// </summary>
        public void remove_DeviceLost(_IBTGAPEvents_DeviceLostEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTGAPEvents_SinkHelper helper = (_IBTGAPEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Example: the list holds two DeviceLost helpers, both holding H. The
                            // first call removes index 0 with count 2 and keeps the connection
                            // point, and the second call removes the remaining one with count 1
                            // and releases it.
                            if ((helper.m_DeviceLostDelegate != null) && helper.m_DeviceLostDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Each call advises a new sink on the shared connection point, creating it first if no
        /// handler of any event is subscribed.
        /// </summary>
        public void add_DeviceFoundNoFilters(_IBTGAPEvents_DeviceFoundNoFiltersEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTGAPEvents_SinkHelper helper = new _IBTGAPEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_DeviceFoundNoFiltersDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The connection point is released only when this removal empties the whole list, not when
        /// the last DeviceFoundNoFilters handler goes.
        /// </summary>
        public void remove_DeviceFoundNoFilters(_IBTGAPEvents_DeviceFoundNoFiltersEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTGAPEvents_SinkHelper helper = (_IBTGAPEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Only the field for this event is compared, so an equal delegate
                            // stored under another event is not matched.
                            if ((helper.m_DeviceFoundNoFiltersDelegate != null) && helper.m_DeviceFoundNoFiltersDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Adds an InquiryComplete subscription; the helper's other delegates stay null.
        /// </summary>
        public void add_InquiryComplete(_IBTGAPEvents_InquiryCompleteEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTGAPEvents_SinkHelper helper = new _IBTGAPEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_InquiryCompleteDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// If no helper matches, the loop ends after count passes and nothing is unadvised or
        /// released.
        /// </summary>
        public void remove_InquiryComplete(_IBTGAPEvents_InquiryCompleteEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTGAPEvents_SinkHelper helper = (_IBTGAPEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Example: with 1 helper that holds a different handler, the test
                            // fails at index 0, index becomes 1, which equals count, and the loop
                            // exits.
                            if ((helper.m_InquiryCompleteDelegate != null) && helper.m_InquiryCompleteDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Last of the six add_ methods; all share the same lock, list and connection point.
        /// </summary>
        public void add_LocalServiceStateChange(_IBTGAPEvents_LocalServiceStateChangeEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTGAPEvents_SinkHelper helper = new _IBTGAPEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_LocalServiceStateChangeDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// After the final removal both shared fields are null, so a later remove_ for any event
        /// returns at the null check.
        /// </summary>
        public void remove_LocalServiceStateChange(_IBTGAPEvents_LocalServiceStateChangeEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTGAPEvents_SinkHelper helper = (_IBTGAPEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Matching is by delegate equality, not reference identity, so an
                            // equal new delegate built from the same method and target removes the
                            // subscription.
                            if ((helper.m_LocalServiceStateChangeDelegate != null) && helper.m_LocalServiceStateChangeDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// The cast throws InvalidCastException if container is not an IConnectionPointContainer;
        /// no connection point is looked up until the first add_.
        /// </summary>
        public _IBTGAPEvents_EventProvider(object container)
        {
            this.m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer) container, false);
        }

        /// <summary>
        /// Runs Finalize directly, then tells the GC not to finalize this object later, so that
        /// cleanup is not run a second time.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }

    
    internal sealed partial class _IBTMApiEvents_EventProvider : _IBTMApiEvents_Event, IDisposable
    {
        /// <summary>
        /// Weak link to the server object that owns the _IBTMApiEvents connection point; it does
        /// not keep that object alive.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// Holds _IBTMApiEvents helpers for all three events; null when none is subscribed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Shared by DeviceReset, ConfigurationReset and DeviceStatus subscriptions.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the _IBTMApiEvents connection point by its IID and starts an empty helper list;
        /// called only when no connection point is held.
        /// </summary>
        private void Init()
        {
            Guid guid = typeof(_IBTMApiEvents).GUID;
            ((IConnectionPointContainer) this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out this.m_ConnectionPoint);
            this.m_aEventSinkHelpers = new ArrayList();
            
        }

        /// <summary>
        /// The lock covers Init, Advise and the list update, so two threads subscribing at once
        /// cannot both run Init.
        /// </summary>
        public void add_DeviceReset(_IBTMApiEvents_DeviceResetEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTMApiEvents_SinkHelper helper = new _IBTMApiEvents_SinkHelper();
                int pdwCookie = 0;
                // The cookie from this Advise is the only way remove_DeviceReset can later
                // unadvise this sink.
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_DeviceResetDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes one DeviceReset subscription per call; the connection point survives while any
        /// helper of the three events remains.
        /// </summary>
        public void remove_DeviceReset(_IBTMApiEvents_DeviceResetEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTMApiEvents_SinkHelper helper = (_IBTMApiEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Example: the list holds [DeviceStatus S, DeviceReset R] and R is
                            // removed. S is skipped at index 0, R matches at index 1, and count 2
                            // keeps the connection point.
                            if ((helper.m_DeviceResetDelegate != null) && helper.m_DeviceResetDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// The handler takes no arguments, so the helper forwards only the fact that
        /// ConfigurationReset occurred.
        /// </summary>
        public void add_ConfigurationReset(_IBTMApiEvents_ConfigurationResetEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTMApiEvents_SinkHelper helper = new _IBTMApiEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_ConfigurationResetDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Searches only the ConfigurationReset field of each helper.
        /// </summary>
        public void remove_ConfigurationReset(_IBTMApiEvents_ConfigurationResetEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTMApiEvents_SinkHelper helper = (_IBTMApiEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            if ((helper.m_ConfigurationResetDelegate != null) && helper.m_ConfigurationResetDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // Tests the pre-removal count, so removing the single remaining
                                // helper of any of the three events releases the connection point.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Creates a helper that forwards only DeviceStatus.
        /// </summary>
        public void add_DeviceStatus(_IBTMApiEvents_DeviceStatusEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTMApiEvents_SinkHelper helper = new _IBTMApiEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_DeviceStatusDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// A handler not in the list leaves everything unchanged.
        /// </summary>
        public void remove_DeviceStatus(_IBTMApiEvents_DeviceStatusEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTMApiEvents_SinkHelper helper = (_IBTMApiEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Example: with helpers [DeviceStatus S], removing S gives count 1, so
                            // the connection point is released and the list is set to null.
                            if ((helper.m_DeviceStatusDelegate != null) && helper.m_DeviceStatusDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Only stores the weak reference; Init does the lookup on first use.
        /// </summary>
        public _IBTMApiEvents_EventProvider(object container)
        {
            this.m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer) container, false);
        }
        
        /// <summary>
        /// Finalize cleanup runs here once, and SuppressFinalize prevents it from running again at
        /// collection.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }

    

    internal sealed partial class _IBTDUNApiEvents_EventProvider : _IBTDUNApiEvents_Event, IDisposable
    {
        /// <summary>
        /// Weak link to the object that owns the _IBTDUNApiEvents connection point.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// With only one event type, every entry here is a StateChange helper.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Null until the first add_StateChange and after the last handler is removed.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Same lazy setup as the other providers, keyed by the _IBTDUNApiEvents IID.
        /// </summary>
        private void Init()
        {
            Guid guid = typeof(_IBTDUNApiEvents).GUID;
            ((IConnectionPointContainer) this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out this.m_ConnectionPoint);
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Each call adds one advised sink, so n calls with the same handler make it run n times
        /// per StateChange.
        /// </summary>
        public void add_StateChange(_IBTDUNApiEvents_StateChangeEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IBTDUNApiEvents_SinkHelper helper = new _IBTDUNApiEvents_SinkHelper();
                int pdwCookie = 0;
                // If Advise fails, the exception leaves the list untouched and the lock is
                // released in finally.
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_StateChangeDelegate = value;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Because all helpers here are StateChange helpers, removing the last StateChange handler
        /// always releases the connection point.
        /// </summary>
        public void remove_StateChange(_IBTDUNApiEvents_StateChangeEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IBTDUNApiEvents_SinkHelper helper = (_IBTDUNApiEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Only the first helper with an equal delegate is removed per call.
                            if ((helper.m_StateChangeDelegate != null) && helper.m_StateChangeDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // Example: with two handlers H1 and H2, removing H2 sees count 2
                                // and keeps the connection point, and removing H1 then sees count
                                // 1 and releases it.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Throws if container does not implement IConnectionPointContainer; nothing is advised
        /// here.
        /// </summary>
        public _IBTDUNApiEvents_EventProvider(object container)
        {
            this.m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer) container, false);
        }
        
        /// <summary>
        /// Calls Finalize itself and then suppresses the GC's finalizer call for this provider.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
