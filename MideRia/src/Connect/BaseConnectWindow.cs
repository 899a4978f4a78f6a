using System.Windows;

namespace MideRia.Connect;

public class BaseConnectWindow : Window
{
    /// <summary>
    /// Set to true when the window closes on a successful connect.
    /// </summary>
    public bool Success { get; internal set; } = false;
}
