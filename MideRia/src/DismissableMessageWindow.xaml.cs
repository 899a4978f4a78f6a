/*
 * A message window showing text with an icon chosen from the MessageBoxImage value, closed either
 * by its OK button or by code on another thread; DismissedExternally tells the two apart once it
 * has closed.
 */
using System;
using System.Windows;
using MideRia.Tools;
using System.Windows.Media;
using LLMTasksHelper;

namespace MideRia;

/// <summary>
///     Interaction logic for DismissableMessageWindow.xaml
/// </summary>
public partial class DismissableMessageWindow : Window
{
    public DismissableMessageWindow(string message, MessageBoxImage image = MessageBoxImage.Asterisk)
    {
        InitializeComponent();
        TextBlock_Message.Text = message;
        Image_MessageBox.Source = IconUtilities.GetIcon(image);
        Button_OK.Focus();
    }

    public bool DismissedExternally { get; private set; }

    public void DismissExternal()
    {
        // When called off the UI thread, it re-enters itself through a synchronous
        // Dispatcher.Invoke, so the flag is set and Close runs on the window's own thread before
        // the caller continues.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(new Action(() => DismissExternal()));
            return;
        }

        DismissedExternally = true;

        Close();
    }

    private void Button_OK_Click(object sender, RoutedEventArgs e)
    {
        DismissedExternally = false;
        Close();
    }
}
