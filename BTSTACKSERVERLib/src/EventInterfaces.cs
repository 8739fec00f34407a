/*
 * Declares the COM event contracts of the Bluetooth stack's server and the managed surface for
 * subscribing to them. The [Guid] interfaces are the source interfaces that the server calls back.
 * Each delegate type carries one source method's parameters in the same order. Each _Event
 * interface pairs add_/remove_ methods with those delegates, and [ComEventInterface] ties it to
 * the provider that advises sinks for it. A caller obtains an _Event interface, calls add_X, and
 * after that every call the server makes on the advised sinks reaches the handler with its
 * arguments unchanged. The tests look up those sinks by the source interface's GUID.
 */
namespace BTSTACKSERVERLib
{
    using System;
    using System.Runtime.InteropServices;

    // The stack's COM server calls these source interfaces on each advised sink; their IIDs are the
    // ones the event providers pass to FindConnectionPoint.
    [Guid("7fbb43ff-548e-4a6e-a445-15bca291ec31"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true)]
    public interface _IBTGAPEvents
    {
        void DiscoveryEvent(object qual, short flags, int eventCode);
        void DeviceFound(object objQual, object objProperties, object objServices, int eventCode);
        void DeviceLost(object objQual);
        void DeviceFoundNoFilters(object objQual, object objProperties, object objServices, int eventCode);
        /// <summary>
        /// quantityFoundSoFar is 16-bit, so a caller holding an int count casts it, as the example
        /// does with args.Length; in an unchecked cast a count of 32768 arrives as -32768.
        /// </summary>
        void InquiryComplete(int resultCode, short quantityFoundSoFar);
        void LocalServiceStateChange(object qual);
    }

    [Guid("5905ca92-5e87-11d4-98ec-006008bf430c"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true)]
    public interface _IBTMApiEvents
    {
        void DeviceReset(int deviceReference);
        void ConfigurationReset();
        void DeviceStatus(int deviceReference, int status);
    }

    [Guid("bb360341-57a7-4d99-86a8-970f40e30ded"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true)]
    public interface _IBTDUNApiEvents
    {
        /// <summary>
        /// fromState is a 16-bit short and status an unsigned 32-bit value, so a raising caller
        /// passes an unsigned literal, as the DUN test does with 3u.
        /// </summary>
        void StateChange(object dialer, object raDevice, object portDevice, object dunDeviceAPI, short fromState, uint status);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true)]
    public interface _IBTFaxApiEvents
    {
        void StateChange(object dialer, object raDevice, object portDevice, object dunDeviceAPI, short fromState, uint status);
    }

    /// <summary>
    /// Every delegate below matches its source method parameter for parameter, so whatever the
    /// server passes is forwarded to the handler as given; changing an order here must be mirrored
    /// in the interface above.
    /// </summary>
    public delegate void _IBTGAPEvents_DiscoveryEventEventHandler(object qual, short flags, int eventCode);
    public delegate void _IBTGAPEvents_DeviceFoundEventHandler(object objQual, object objProperties, object objServices, int eventCode);
    public delegate void _IBTGAPEvents_DeviceLostEventHandler(object objQual);
    public delegate void _IBTGAPEvents_DeviceFoundNoFiltersEventHandler(object objQual, object objProperties, object objServices, int eventCode);
    public delegate void _IBTGAPEvents_InquiryCompleteEventHandler(int resultCode, short quantityFoundSoFar);
    public delegate void _IBTGAPEvents_LocalServiceStateChangeEventHandler(object qual);
    public delegate void _IBTMApiEvents_DeviceResetEventHandler(int deviceReference);
    public delegate void _IBTMApiEvents_ConfigurationResetEventHandler();
    public delegate void _IBTMApiEvents_DeviceStatusEventHandler(int deviceReference, int status);
    public delegate void _IBTDUNApiEvents_StateChangeEventHandler(object dialer, object raDevice, object portDevice, object dunDeviceAPI, short fromState, uint status);
    public delegate void _IBTFaxApiEvents_StateChangeEventHandler(object dialer, object raDevice, object portDevice, object dunDeviceAPI, short fromState, uint status);

    // The runtime creates the provider named here, with the COM object as its connection point
    // container, when a caller subscribes through this interface.
    [ComEventInterface(typeof(_IBTGAPEvents), typeof(_IBTGAPEvents_EventProvider)), ComVisible(false)]
    public interface _IBTGAPEvents_Event
    {
        /// <summary>
        /// Each add_ call gets its own advised sink, and remove_ unadvises only the sink of the
        /// handler passed: after adding two DeviceLost handlers and removing one, the tests find
        /// exactly one sink left and only the other handler called.
        /// </summary>
        void add_DiscoveryEvent(_IBTGAPEvents_DiscoveryEventEventHandler value);
        void remove_DiscoveryEvent(_IBTGAPEvents_DiscoveryEventEventHandler value);
        void add_DeviceFound(_IBTGAPEvents_DeviceFoundEventHandler value);
        void remove_DeviceFound(_IBTGAPEvents_DeviceFoundEventHandler value);
        void add_DeviceLost(_IBTGAPEvents_DeviceLostEventHandler value);
        void remove_DeviceLost(_IBTGAPEvents_DeviceLostEventHandler value);
        void add_DeviceFoundNoFilters(_IBTGAPEvents_DeviceFoundNoFiltersEventHandler value);
        void remove_DeviceFoundNoFilters(_IBTGAPEvents_DeviceFoundNoFiltersEventHandler value);
        void add_InquiryComplete(_IBTGAPEvents_InquiryCompleteEventHandler value);
        void remove_InquiryComplete(_IBTGAPEvents_InquiryCompleteEventHandler value);
        void add_LocalServiceStateChange(_IBTGAPEvents_LocalServiceStateChangeEventHandler value);
        void remove_LocalServiceStateChange(_IBTGAPEvents_LocalServiceStateChangeEventHandler value);
    }

    /// <summary>
    /// Works like the GAP interface: handlers added here receive the three device and configuration
    /// callbacks that the server raises on _IBTMApiEvents sinks.
    /// </summary>
    [ComEventInterface(typeof(_IBTMApiEvents), typeof(_IBTMApiEvents_EventProvider)), ComVisible(false)]
    public interface _IBTMApiEvents_Event
    {
        void add_DeviceReset(_IBTMApiEvents_DeviceResetEventHandler value);
        void remove_DeviceReset(_IBTMApiEvents_DeviceResetEventHandler value);
        void add_ConfigurationReset(_IBTMApiEvents_ConfigurationResetEventHandler value);
        void remove_ConfigurationReset(_IBTMApiEvents_ConfigurationResetEventHandler value);
        void add_DeviceStatus(_IBTMApiEvents_DeviceStatusEventHandler value);
        void remove_DeviceStatus(_IBTMApiEvents_DeviceStatusEventHandler value);
    }

    /// <summary>
    /// A single add_/remove_ pair, because the DUN source interface has a single StateChange
    /// callback.
    /// </summary>
    [ComEventInterface(typeof(_IBTDUNApiEvents), typeof(_IBTDUNApiEvents_EventProvider)), ComVisible(false)]
    public interface _IBTDUNApiEvents_Event
    {
        void add_StateChange(_IBTDUNApiEvents_StateChangeEventHandler value);
        void remove_StateChange(_IBTDUNApiEvents_StateChangeEventHandler value);
    }
}
