/*
 * Main window that, once opened, gives its view model a notification manager for the window's top
 * level, reusing an attached one or creating a new one.
 */
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using FirmwareUpgrade.ViewModels;
using System;
using Ursa.Controls;
using Notification = Ursa.Controls.Notification;


namespace FirmwareUpgrade.Views;

public partial class MainWindow : Window
{
    
    public MainWindow()
    {
        InitializeComponent();
        
        // Setup waits for Opened, when DataContext and the top level are read.
        this.Opened += MainWindow_Opened;
    }
    private void MainWindow_Opened(object sender, EventArgs e)
    {
        // ✅ 安全地拿到当前窗口的 TopLevel
        var viewModel = this.DataContext as MainWindowViewModel;
        // Without a MainWindowViewModel, no manager is assigned.
        if (viewModel == null)
            return;
        var topLevel = TopLevel.GetTopLevel(this);
        // Reusing a found manager keeps one per top level.
        viewModel.NotificationManager =
            Ursa.Controls.WindowNotificationManager.TryGetNotificationManager(topLevel, out var mgr)
                ? mgr
                : new Ursa.Controls.WindowNotificationManager(topLevel);
        
    }
    public async void PointerPressed(PointerPressedEventArgs e)
    {

    }
    
    private void Binding(object sender, PointerPressedEventArgs e)
    {
		

    }
}
