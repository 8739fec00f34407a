/*
 * A two-page pairing wizard. The constructor fills the intro page and buttons with localized text.
 * Next switches to the connect page and starts a one-second timer. Each tick asks the shared
 * m_btwConfig whether the peer is paired as HID; a nonzero answer stops the timer, shows the
 * paired text and enables Finish. Finish and Cancel set DialogResult, and closing the window stops
 * any running timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using wbtapiM;

namespace BTWUIHid
{
    /// <summary>
    /// Interaction logic for Wizard.xaml: pairs an iOS peer with this PC as a HID keyboard. The intro
    /// page leads to the connect page, which waits until the peer is paired and then enables Finish.
    /// </summary>
    public partial class Wizard : Window
    {
        /// <summary>
        /// Static and null until something assigns it; PairedTimer_Tick dereferences it, so it must
        /// be set before Next starts the timer.
        /// </summary>
        public static BTWConfig m_btwConfig = null;

        public long DeviceAddress { get; set; }
        public string DeviceName { get; set; }

        private DispatcherTimer m_PairedTimer = null;

        public Wizard()
        {
            InitializeComponent();
            App.SetFlowDirection(this);

            Title = App.GetString(App.BTWUIHidResourceIDS.stringApplicationName);
            m_IntroTopText.Text = App.GetString(App.BTWUIHidResourceIDS.stringWizardIntroTopText);
            m_IntroBottomText.Text = App.GetString(App.BTWUIHidResourceIDS.stringWizardIntroBottomText);
            m_NextButton.Content = App.GetString(App.BTWUIHidResourceIDS.stringWizardNextButtonText);
            m_FinishButton.Content = App.GetString(App.BTWUIHidResourceIDS.stringWizardFinishButtonText);
            m_CancelButton.Content = App.GetString(App.BTWUIHidResourceIDS.stringWizardCancelButtonText);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // DeviceName fills the {0} placeholder; if it is null, String.Format inserts an empty
            // string.
            m_ConnectTopText.Text = String.Format(App.GetString(App.BTWUIHidResourceIDS.stringWizardConnectTopText), DeviceName);
            m_ConnectBottomText.Text = App.GetString(App.BTWUIHidResourceIDS.stringWizardConnectBottomText);
            m_IntroPage.Visibility = Visibility.Collapsed;
            m_ConnectPage.Visibility = Visibility.Visible;
            m_NextButton.Visibility = Visibility.Collapsed;
            m_FinishButton.Visibility = Visibility.Visible;

            // Ask the stack about once a second until the peer has paired as HID.
            m_PairedTimer = new DispatcherTimer();
            // A DispatcherTimer ticks on the window's UI thread, so the tick handler can update
            // controls directly.
            m_PairedTimer.Interval = TimeSpan.FromSeconds(1);
            m_PairedTimer.Tick += PairedTimer_Tick;
            m_PairedTimer.Start();
        }

        private void PairedTimer_Tick(object sender, EventArgs e)
        {
            // Any nonzero result counts as paired; stopping the timer first means the text and
            // button are set only once.
            if (m_btwConfig.IsPairedAsHid() != 0)
            {
                m_PairedTimer.Stop();
                m_NowPairedText.Text = App.GetString(App.BTWUIHidResourceIDS.stringWizardNowPaired);
                m_FinishButton.IsEnabled = true;
            }
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // For a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return this value.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Wizard_Closed(object sender, EventArgs e)
        {
            // The timer is still null if Next was never clicked; stopping it keeps ticks from
            // calling the stack after the window is gone.
            if (m_PairedTimer != null)
            {
                m_PairedTimer.Stop();
            }
        }
    }
}
