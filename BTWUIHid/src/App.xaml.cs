/*
 * Startup logic for a WPF application that reads command-line switches, keeps one running instance
 * per device address and sets up the shared static BTWConfig used by the rest of the program.
 * Application_Startup parses /deviceAddr, /UsePC and /PeerConnected into static fields, then calls
 * IsAppAlreadyRunning, which may bring another instance's window forward or, after asking the
 * user, end that instance. When a real device address is given, the config is initialized, checked
 * for HID permission and HID-initialized. For an iOS peer not yet paired as HID and not using the
 * PC, a modal Wizard runs first. Application_Exit releases the config when the application ends.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using wbtapiM;
using System.Resources;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Management;
using BTWUIHid.Properties;


namespace BTWUIHid
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared across the program. It is null until startup or IsAppAlreadyRunning creates one,
        /// and is set back to null whenever a startup check fails or the other-instance prompt
        /// finishes.
        /// </summary>
        public static BTWConfig m_btwConfig = null; //global
        public static Window m_MainWindow = null;   //global
        public static string m_DeviceName;

        public static string m_sdeviceAddr = null;
        public static bool m_bUsePC = false;
        public static bool m_bPeerConnected = false;
        public static bool m_bRemoteStart = false;

        /// <summary>
        /// This is a three-state cache: -1 means not yet asked, 1 means the peer is iOS and 0 means
        /// it is not. IsPeer_iOS fills it on its first call.
        /// </summary>
        public static int m_IsPeer_iOS = -1;

        /// <summary>
        /// The numeric values act as resource keys. GetString turns each value into its decimal
        /// text, so stringThisDevice looks up the key "27". Changing a number breaks its lookup
        /// unless the resource key changes with it.
        /// </summary>
        public enum BTWUIHidResourceIDS
        {
            stringAppNoCommandLine = 1,
            stringConnectedStatusLabel_Connected = 2,
            stringConnectedStatusLabel_Disconnected = 3,
            stringActiveStatusLabel_Enabled = 4,
            stringActiveStatusLabel_Disabled = 5,
            stringClickToActivateLabel_Start = 6,
            stringClickToActivateLabel_Stop = 7,
            stringHereLinkText = 8,

            stringWizardNextButtonText = 9,
            stringWizardCancelButtonText = 10,
            stringWizardFinishButtonText = 11,

            stringWizardIntroTopText = 12,

            stringWizardConnectBottomText = 13,
            stringWizardConnectMiddleText = 14,
            stringWizardConnectTopText = 15,
            stringWizardUsePCandKbdAndMouse = 16,
            stringWizardIntroBottomText = 17,
            stringWizardIntroBottomTextInitial = 18,
            stringWizardConnectTopTextRem = 19,
            stringWizardConnectTopTextAdd = 20,
            stringWizardConnectBottomFinal = 21,
            stringWizardIntroBottomTextIOS = 22,
            stringWizardConnectTopTextRemIOS = 23,
            stringWizardFinishLoadingDrivers = 24,
            stringChangeApplications = 25,
            stringApplicationName = 26,
            stringThisDevice = 27,
            stringConnectionFailed = 28,
            stringWizardLastLine = 29,
            stringWizardNowPaired = 30,
            stringMouseNotSupported = 31,
            stringPasteClipboardText = 32,
            stringNoClipboardText = 33
        }
        
        /// <summary>
        /// These are ShowWindow command values for ShowWindowAsync. Only SW_RESTORE is used here.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("Bthprops.cpl")]
        private static extern bool BluetoothIsDiscoverable(IntPtr hRadio);

        public long bd_addr;

        // Get resource string.
        public static string GetString(BTWUIHidResourceIDS resourceID)
        {
            // The key comes from the enum value, not its name. For example, stringNoClipboardText
            // becomes "33".
            int resourceInt = (int)resourceID;
            string strID = "";

            // If the key is missing or the resource is not a string, the exception is traced and
            // "" is returned, so callers get an empty text rather than a failure.
            try
            {
                strID = (string)App.Current.FindResource(resourceInt.ToString());
            }
            catch (Exception e)
            {
                string output = string.Format("{0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                Trace.WriteLine(output);
            }

            return strID;
        }

        public static Boolean IsPeer_iOS()
        {
            // App.m_btwConfig must already be set on the first call. Later calls reuse the cached
            // answer even if the config is replaced.
            if (m_IsPeer_iOS < 0)
            {
                m_IsPeer_iOS = App.m_btwConfig.IsPeeriOS() ? 1 : 0;
            }
            return m_IsPeer_iOS > 0;
        }

        /// <summary>
        /// This uses the same fallback as GetString but takes the key directly and uses ToString
        /// instead of a cast, so non-string resources come back as their text form.
        /// </summary>
        public static string GetResourceString(string str)
        {
            string value = string.Empty;
            try
            {
                value = App.Current.FindResource(str).ToString();
            }
            catch (Exception e)
            {
                string output = string.Format("{0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                Trace.WriteLine(output);
            }
            return value;
        }

        public static Boolean IsAppAlreadyRunning(string sDeviceAddr)
        {
            Boolean isRunning = false;
            // A null address becomes "". Every command line contains the empty string, so any
            // other instance of this program then counts as running for the same device.
            string deviceAddressArgument = "";
            if (sDeviceAddr != null)
            {
                deviceAddressArgument = sDeviceAddr;
            }
            deviceAddressArgument = deviceAddressArgument.ToLower();

            Process currentProcess = Process.GetCurrentProcess();
            Process[] processCol = Process.GetProcesses();
            ManagementScope managementScope = new ManagementScope();
            ObjectQuery query = new ObjectQuery("Select * from Win32_Process");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

            // WMI is used because Process does not expose command lines. Every process on the
            // machine is scanned until the first matching one is found.
            foreach (ManagementObject result in searcher.Get())
            {
                int processIDResult = int.Parse(result["ProcessId"].ToString());
                // The current process is skipped so the instance never matches itself.
                if (currentProcess.Id != processIDResult)
                {
                    String currentProcessName = currentProcess.ProcessName.ToLower();
                    Object commandLineResult = result["CommandLine"];
                    if (commandLineResult != null)
                    {
                        String commandLine = commandLineResult.ToString().ToLower();
                        // The match is a substring test on lowercased text, so the process name
                        // may appear anywhere in the command line, including inside a path.
                        if (commandLine.Contains(currentProcessName))
                        {
                            if (commandLine.Contains(deviceAddressArgument))
                            {
                                // The WMI result has no window handle, so the Process list is
                                // searched by id. A minimized window is restored before it is
                                // brought to the foreground.
                                foreach (Process p in processCol)
                                {
                                    if (p.Id == processIDResult)
                                    {
                                        IntPtr windowHandle = p.MainWindowHandle;
                                        if (IsIconic(windowHandle))
                                        {
                                            ShowWindowAsync(windowHandle, SW_RESTORE);
                                        }
                                        SetForegroundWindow(windowHandle);
                                    }
                                }
                                isRunning = true;
                                break;
                            }
                            else
                            {
                                // Another instance serves a different device. A temporary config
                                // for this instance's address is built only to read its name for
                                // the prompt, which relies on m_sdeviceAddr being parsed as hex
                                // already.
                                m_btwConfig = new BTWConfig(long.Parse(m_sdeviceAddr, System.Globalization.NumberStyles.HexNumber));
                                m_btwConfig.Initialize();
                                String devicename = "";
                                if (m_btwConfig != null)
                                    devicename = m_btwConfig.getDeviceName();

                                if (devicename.Length == 0)
                                {
                                    devicename = GetString(BTWUIHidResourceIDS.stringThisDevice);
                                }

                                string messageBoxText = GetString(BTWUIHidResourceIDS.stringChangeApplications);
                                string caption = GetString(BTWUIHidResourceIDS.stringApplicationName);
                                MessageBoxButton button = MessageBoxButton.YesNo;
                                MessageBoxImage icon = MessageBoxImage.Asterisk;

                                // The resource text is a format string, and {0} receives the
                                // device name or the generic "this device" text.
                                MessageBoxResult messageBoxResult = MessageBox.Show(String.Format(messageBoxText, devicename),
                                    caption, button, icon);

                                // Yes kills the other instance and leaves isRunning false, so this
                                // one continues. No leaves the other instance and returns true, so
                                // this one shuts down. Either way the temporary config is released
                                // and cleared.
                                if (messageBoxResult == MessageBoxResult.Yes)
                                {
                                    foreach (Process p in processCol)
                                    {
                                        if (p.Id == processIDResult)
                                        {
                                            p.Kill();
                                        }
                                    }
                                    m_btwConfig.Uninitialize();
                                    m_btwConfig = null;
                                    break;
                                }
                                else
                                {
                                    isRunning = true;
                                    m_btwConfig.Uninitialize();
                                    m_btwConfig = null;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return isRunning;
        }

        // Set the Flow direction of current instance of the window based on UICulture for Hebrew
        public static void SetFlowDirection(Window w)
        {
            // Only the exact culture names "he-IL" and "ar-SA" get right-to-left. Any other
            // culture, including other Arabic locales, gets left-to-right.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name == "he-IL"
                || System.Globalization.CultureInfo.CurrentUICulture.Name == "ar-SA")
            {
                w.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                w.FlowDirection = FlowDirection.LeftToRight;
            }
            
        }

        /// <summary>
        /// Holds the result of the latest Initialize call. It is checked only on the device-address
        /// path.
        /// </summary>
        private BTW_CONFIG_RETCODE m_appStartupRetCode;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The Aero theme dictionary is merged into the application resources before any window
            // is created.
            ResourceDictionary dictionary = Application.LoadComponent(
                new Uri("PresentationFramework.Aero;V3.0.0.0;31bf3856ad364e35;component\\themes/aero.normalcolor.xaml", UriKind.Relative)) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(dictionary);  

            if (e.Args.Length == 0)
            {
                // We dont have enough args just shut down. Means a standalone
                // instance of app was started.

                m_btwConfig = new BTWConfig(long.Parse("FFFFFF", System.Globalization.NumberStyles.HexNumber));
                // Even with no arguments, a config with the fixed address "FFFFFF" is initialized
                // before the message is printed and shutdown is requested.
                m_appStartupRetCode = m_btwConfig.Initialize();
                m_btwConfig.ODS(false, "After m_btwConfig.Initialize()");

                Console.WriteLine(App.GetString(App.BTWUIHidResourceIDS.stringAppNoCommandLine));
                Application.Current.Shutdown();
                System.Diagnostics.Trace.WriteLine("-App.app_Startup  - No command line arguments");
                return;
            }

            // parse the command arguments for /deviceAddr=<string> and the /UsePC and /PeerConnected switches
            String argumentFormat = "(?<argname>/\\w+)(=(?<argvalue>\\w+))?";

            foreach (String argument in e.Args)
            {
                Match match = Regex.Match(argument, argumentFormat);
                if (match.Success)
                {
                    switch (match.Groups["argname"].Value)
                    {
                        case "/deviceAddr":
                            // The value is later parsed as hex, e.g. "1A2B" becomes 6699. "FFFFFF",
                            // like a missing or empty address, skips the device-specific setup below.
                            m_sdeviceAddr = match.Groups["argvalue"].Value;
                            break;
                        case "/UsePC":
                            m_bUsePC = true;
                            break;
                        case "/PeerConnected":
                            m_bPeerConnected = true;
                            m_bRemoteStart = true;
                            break;
                    }
                }
                else
                {
                    // One argument without a slash-prefixed name aborts the whole startup, even
                    // after valid arguments have been read.
                    Application.Current.Shutdown();
                    System.Diagnostics.Trace.WriteLine("-App.app_Startup  - Invalid command line arguments");
                    return;
                }
            }

            // This check runs before the config for this address is created, because
            // IsAppAlreadyRunning assigns and clears m_btwConfig itself.
            if (IsAppAlreadyRunning(m_sdeviceAddr))
            {
                System.Diagnostics.Trace.WriteLine("-App.app_Startup  - App Already Running!");
                // A default config is left initialized in m_btwConfig when this instance shuts
                // down because another one is running.
                m_btwConfig = new BTWConfig(long.Parse("FFFFFF", System.Globalization.NumberStyles.HexNumber));
                m_appStartupRetCode = m_btwConfig.Initialize();
                Application.Current.Shutdown();
                System.Diagnostics.Trace.WriteLine("-App.app_Startup  - No command line arguments");
                return;
            }
            // The comparison with "FFFFFF" ignores case, so "ffffff" also skips the
            // device-specific setup.
            if (!String.IsNullOrEmpty(m_sdeviceAddr) && m_sdeviceAddr.ToUpper() != "FFFFFF")
            {
                m_btwConfig = new BTWConfig(long.Parse(m_sdeviceAddr, System.Globalization.NumberStyles.HexNumber));
                m_appStartupRetCode = m_btwConfig.Initialize();
                m_btwConfig.ODS(false, "After m_btwConfig.Initialize()");
                if (m_appStartupRetCode != BTW_CONFIG_RETCODE.CONFIG_SUCCESS)
                {
                    // The config is released and cleared before shutdown, so Application_Exit,
                    // which checks for null, does no further teardown on it.
                    if (m_btwConfig != null)
                    {
                        m_btwConfig.Uninitialize();
                        m_btwConfig = null;
                    }

                    Application.Current.Shutdown();
                    System.Diagnostics.Trace.WriteLine("-App.app_Startup  - appStartupRetCode != BTW_CONFIG_RETCODE.CONFIG_SUCCESS");
                    return;
                }

                if (!m_btwConfig.IsHidDeviceAllowed())
                {
                    m_btwConfig.Uninitialize();
                    m_btwConfig = null;
                    Application.Current.Shutdown();
                    System.Diagnostics.Trace.WriteLine("-IsHidDeviceAllowed() == false");
                    return;
                }

                if (m_btwConfig != null)
                    m_btwConfig.HidInitialize();
            }

            // With no real address, both IsAppAlreadyRunning branches leave m_btwConfig null. In
            // that case m_DeviceName stays unset and the wizard branch is skipped.
            if (m_btwConfig != null)
                m_DeviceName = m_btwConfig.getDeviceName();

            // The wizard runs only when all four hold: a config exists, the peer is iOS,
            // IsPairedAsHid returns 0 and /UsePC was not passed.
            if (m_btwConfig != null && IsPeer_iOS() && m_btwConfig.IsPairedAsHid() == 0 && !m_bUsePC)
            {
                m_btwConfig.ODS(false, "discoverable check");
                // A zero radio handle is passed to the discoverability query. A failed
                // SetDiscoverable call is only logged, and the wizard still runs.
                IntPtr hRadio = IntPtr.Zero;
                if (!BluetoothIsDiscoverable(hRadio))
                {
                    m_btwConfig.ODS(false, "Turned discoverable on");
                    if (!m_btwConfig.SetDiscoverable(true))
                    {
                        m_btwConfig.ODS(false, "m_btwConfig.SetDiscoverable() failed");
                    }
                }

                Wizard w = new Wizard();
                Wizard.m_btwConfig = m_btwConfig;
                w.DeviceAddress = long.Parse(m_sdeviceAddr, System.Globalization.NumberStyles.HexNumber);
                w.DeviceName = m_DeviceName;
                // The wizard is the only window at this point. Explicit shutdown mode keeps the
                // application alive when it closes, so the main window can still open afterwards.
                this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                w.ShowDialog();
                // Services are started after the wizard closes, whatever its result. The UI thread
                // then blocks for three seconds before acting on that result.
                m_btwConfig.StartServices();

                Thread.Sleep(3000);

                // A true result restores normal shutdown on the last window close. A false or null
                // result ends the application.
                if (w.DialogResult == true)
                {
                    this.ShutdownMode = ShutdownMode.OnLastWindowClose;
                }
                else
                {
                    Application.Current.Shutdown();
                }
            }
            else
            {
                this.ShutdownMode = ShutdownMode.OnLastWindowClose;
            }
        }

        private void Dispose()
        {
            // Runs the same teardown as the Exit event, with null arguments.
            Application_Exit(this, null);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // m_MainWindow is cleared first. The config is then released in a fixed order:
            // keyboard unset, HID uninitialized, config uninitialized, then CloseAmpfl.
            m_MainWindow = null;
            if (m_btwConfig != null)
            {
                m_btwConfig.ODS(false, "Application_Exit");   // Added for log to show app exited
                m_btwConfig.UnsetKeyboard();
                m_btwConfig.HidUninitialize();
                m_btwConfig.Uninitialize();
                m_btwConfig.CloseAmpfl();
            }
        }
    }
}
