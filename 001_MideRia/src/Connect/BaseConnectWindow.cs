using System.Windows;

namespace MideRia.Connect;

public class BaseConnectWindow : Window
{
    /// <summary>
    /// In the window code shown, only a completed language step sets this to true.
    /// </summary>
    public bool Success { get; internal set; } = false;
}
