using System.Windows;

namespace BTWUIHid
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: shows the peer device this PC serves and whether it is
    /// connected.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            App.m_MainWindow = this;
            App.SetFlowDirection(this);

            Title = App.GetString(App.BTWUIHidResourceIDS.stringApplicationName);
            m_DeviceNameText.Text = App.m_DeviceName;
            m_ConnectedStatusText.Text = App.GetString(App.m_bPeerConnected
                ? App.BTWUIHidResourceIDS.stringConnectedStatusLabel_Connected
                : App.BTWUIHidResourceIDS.stringConnectedStatusLabel_Disconnected);
        }
    }
}
