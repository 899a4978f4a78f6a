/*
 * Lets the user pick between two connection routes and closes the window as soon as one of its two
 * checkable buttons is checked, leaving the choice in SelectedConnectType for the caller to read
 * afterwards. Left and Right move focus between the buttons, and Return checks whichever one has
 * focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MideRia.Properties;
using MideRia.Tools;

namespace MideRia.Connect;

public partial class DeviceSelectWindow
{
    public ConnectType SelectedConnectType;

    public DeviceSelectWindow()
    {
        InitializeComponent();
    }

    private void BtnGo_OnChecked(object sender, RoutedEventArgs e)
    {
        SelectedConnectType = ConnectType.WpsGO;
        this.Close();
    }

    private void BtnWifi_OnChecked(object sender, RoutedEventArgs e)
    {
        SelectedConnectType = ConnectType.WebSocket;
        this.Close();
    }

    private void DeviceSelectWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Any value other than the two routes is reset to None, so closing the window without
        // picking reports None.
        if (SelectedConnectType != ConnectType.WpsGO && SelectedConnectType != ConnectType.WebSocket)
            SelectedConnectType = ConnectType.None;
    }

    private void DeviceSelectWindow_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            if (btnGo.IsFocused)
                btnGo.IsChecked = true;
            else if (btnWifi.IsFocused)
                btnWifi.IsChecked = true;
        }
        else if (e.Key == Key.Left)
        {
            btnGo.Focus();
        }
        else if (e.Key == Key.Right)
        {
            btnWifi.Focus();
        }
    }
}
