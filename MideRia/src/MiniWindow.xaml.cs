/*
 * Shows a small non-activating window docked to the left or right edge of a monitor's work area, a
 * third of the way down. The side is fixed once, from where the parent window sits. Its message
 * hook re-reads monitor data and re-docks the window on two messages. Ordinary close requests are
 * cancelled, so ForceClose is the only way to shut it.
 */
using System.Windows;
using System;
using System.Windows.Interop;
using System.ComponentModel;
using MideRia.Tools;
using LLMTasksHelper;

namespace MideRia;

public partial class MiniWindow
{
	private IntPtr myHandle;
	private HwndSource hwndSource;

	private Win32.NativeMonitorInfo monitorInfo;
	private readonly bool isLeft;

	private bool isForceClose = false;

	internal MiniWindow(IntPtr parentHandle)
	{
		this.InitializeComponent();

        Win32.NativeRectangle rect;
		Win32.GetWindowRect(parentHandle, out rect);
		this.monitorInfo = new Win32.NativeMonitorInfo();
		// isLeft is decided by the parent's horizontal centre, relative to the work area. With the
		// work area running from 0 to 1920 and the parent at Left 1500, 400 wide, x is 1700, which
		// is not below 960, so the window docks right. If the monitor lookup fails, isLeft stays
		// false and the window also goes right.
		if (this.GetMonitorInfo(parentHandle)) {
		    int screenWidth = this.monitorInfo.Work.Right - this.monitorInfo.Work.Left;
             int width = rect.Right - rect.Left;
		    int x = rect.Left - this.monitorInfo.Work.Left + width / 2;
		    this.isLeft = (x < screenWidth / 2);
        }

		if (this.isLeft)
		{
		    this.borderLeft.Visibility = Visibility.Visible;
		    this.borderRight.Visibility = Visibility.Collapsed;
        } else
		{
		    this.borderLeft.Visibility = Visibility.Collapsed;
		    this.borderRight.Visibility = Visibility.Visible;
        }

		Logger.WriteLog("Main", LOG_LEVEL.LL_TRACE_LOG, "Created mini window.");
    }

	private void MiniWindow_OnSourceInitialized(object? sender, EventArgs e)
	{
		WindowInteropHelper window = new WindowInteropHelper(this);
		myHandle = window.Handle;
		// The no-activate style keeps clicks on this window from taking the foreground away from
		// other windows.
		int exStyle = Win32.GetWindowLong(this.myHandle, -20); // GWL_EXSTYLE
		exStyle |= 0x08000000; // WS_EX_NOACTIVATE
		Win32.SetWindowLong(this.myHandle, -20, exStyle);

        this.hwndSource = PresentationSource.FromVisual(this) as HwndSource;
		if (this.hwndSource != null)
		{
		    this.hwndSource.AddHook(WndProc);
        }
		MoveToEdge();
	}

	private void MiniWindow_OnLoaded(object? sender, RoutedEventArgs e)
	{
		MoveToEdge();
		Logger.WriteLog("Main", LOG_LEVEL.LL_TRACE_LOG, "Mini window loaded.");
	}
	
	private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
	{
		// Any other message falls through, and the hook always returns zero without setting
		// handled, so WPF still processes every message.
		if (msg == Win32.CloseMsg)
		{
			this.ForceClose();
		}
		else if (msg == 0x2E0 || msg == 0x7E)
		{
			if (this.GetMonitorInfo(this.myHandle))
			{
				this.MoveToEdge();
			}
		}
		return IntPtr.Zero;
	}

	public void ForceClose()
	{
		isForceClose = true;
		this.Close();
	}

	private void MiniWindow_OnClosing(object? sender, CancelEventArgs e)
	{
		// Cancelling every close not started by ForceClose keeps the window alive. The hook is
		// removed only on a real close.
		if (!isForceClose) {
		    e.Cancel = true;
		}
		else this.hwndSource?.RemoveHook(WndProc);
	}

	/// <summary>
	/// Replaces monitorInfo only when both lookups succeed, so on failure the previous work area is
	/// kept.
	/// </summary>
	private bool GetMonitorInfo(IntPtr hwnd)
	{
		IntPtr monitor = Win32.MonitorFromWindow(hwnd, 2);
		if (monitor != IntPtr.Zero)
		{
			this.monitorInfo = new Win32.NativeMonitorInfo();
			if (Win32.GetMonitorInfo(monitor, this.monitorInfo))
			{
				return true;
			}
		}
		return false;
	}

	private void MoveToEdge()
	{
        Win32.NativeRectangle rect;
        Win32.GetWindowRect(this.myHandle, out rect);
        int width = rect.Right - rect.Left;
        int height = rect.Bottom - rect.Top;

		int workHeight = this.monitorInfo.Work.Bottom - this.monitorInfo.Work.Top;
		// With a work area from 0 to 1040, top is 346.
		int top = this.monitorInfo.Work.Top + workHeight / 3; // 工作畫面的上方+高度的1/3

		int left;
		if (this.isLeft)
		{
			left = this.monitorInfo.Work.Left;
		}
		else
		{
            // The right edge minus the current width puts the window flush against the edge, for
            // example 1920 minus 80 gives 1840.
            left = this.monitorInfo.Work.Right - (rect.Right - rect.Left);
		}
		System.Console.WriteLine($"Left={left} top={top} width={width} height={height}");
        Win32.MoveWindow(this.myHandle, left, top, width, height, false);
	}

	private void BtnRight_OnClick(object? sender, RoutedEventArgs e)
	{
		this.ForceClose();
	}
}
