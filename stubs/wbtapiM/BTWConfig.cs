// Stand-in for the Bluetooth stack's managed API (wbtapiM), which needs the stack, a device. It holds
// only what BTWUIHid calls and answers as an allowed iOS peer with no known name that is not yet
// paired as HID, until discoverable is turned on and the peer can pair.
namespace wbtapiM
{
    using System.Diagnostics;

    public enum BTW_CONFIG_RETCODE
    {
        CONFIG_SUCCESS = 0
    }

    public class BTWConfig
    {
        // Once this PC is discoverable the peer can pair, and stays paired.
        private bool m_bPairedAsHid = false;

        public BTWConfig(long deviceAddress)
        {
        }

        public BTW_CONFIG_RETCODE Initialize()
        {
            return BTW_CONFIG_RETCODE.CONFIG_SUCCESS;
        }

        public void Uninitialize()
        {
        }

        public void ODS(bool bError, string text)
        {
            Trace.WriteLine(text);
        }

        public string getDeviceName()
        {
            return "";
        }

        public bool IsPeeriOS()
        {
            return true;
        }

        public bool IsHidDeviceAllowed()
        {
            return true;
        }

        public void HidInitialize()
        {
        }

        public void HidUninitialize()
        {
        }

        public int IsPairedAsHid()
        {
            return m_bPairedAsHid ? 1 : 0;
        }

        public bool SetDiscoverable(bool bDiscoverable)
        {
            if (bDiscoverable)
            {
                m_bPairedAsHid = true;
            }
            return true;
        }

        public void StartServices()
        {
        }

        public void UnsetKeyboard()
        {
        }

        public void CloseAmpfl()
        {
        }
    }
}
