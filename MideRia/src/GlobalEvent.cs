/*
 * A static hub that lets any part of the app ask for closing, freeing the mutex, freeing it and
 * restarting, or reconnecting. Each method raises its event only when there are subscribers. The
 * hub also holds shared connection and test settings.
 */
using System;
using System.Windows.Media.Imaging;

namespace MideRia;

internal static class GlobalEvent
{
    public static event EventHandler OnCloseApp;
    public static event EventHandler OnFreeMutex;
    public static event EventHandler OnFreeMutexAndRestart;
    public static event EventHandler OnAskReconnect;

    public static ConnectType CurrentConnectType { get; set; }
    public static ConnectType PreferredConnectType { get; set; }

    public static string UsbSerial { get; set; }

    public static BitmapImage CachedQrCode { get; set; }

    public static bool IsTestAPI { get; set; }

    public static bool IsTestWebSocket { get; set; }
    public static bool IsTestVwid { get; set; }

    /// <summary>
    /// Starts true and changes only through SetDictionaryCallback.
    /// </summary>
    public static bool CanDictionaryProcessUrl { get; private set; } = true;

    /// <summary>
    /// Subscribers get a null sender here, and null event args from every raiser except
    /// FreeMutexAndRestart, which passes EventArgs.Empty.
    /// </summary>
    public static void CloseApp()
    {
        OnCloseApp?.Invoke(null, null);
    }

    public static void FreeMutex()
    {
        OnFreeMutex?.Invoke(null, null);
    }

    public static void FreeMutexAndRestart()
    {
        OnFreeMutexAndRestart?.Invoke(null, EventArgs.Empty);
    }

    public static void AskReconnect()
    {
        OnAskReconnect?.Invoke(null, null);
    }

    public static void ClientReconnected()
    {
    }

    public static void SetDictionaryCallback(bool isEnabled)
    {
        CanDictionaryProcessUrl = isEnabled;
    }
}
