using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.Notifications;
using Avalonia.Headless;
using Avalonia.VisualTree;
using FirmwareUpgrade.ViewModels;
using FirmwareUpgrade.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(FirmwareUpgrade.Tests.Harness))]

namespace FirmwareUpgrade.Tests;

public static class Harness
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>The window with its view model, shown and laid out as the program opens it.</summary>
    public static (MainWindow, MainWindowViewModel) OpenWindow()
    {
        var viewModel = new MainWindowViewModel();
        var window = new MainWindow { DataContext = viewModel };
        window.Show();
        window.UpdateLayout();
        return (window, viewModel);
    }

    public static bool ShowsNotification(MainWindow window, string message, NotificationType type) =>
        window.GetVisualDescendants().OfType<NotificationCard>()
            .Any(card => card.NotificationType == type && (card.Content as INotification)?.Message == message);

    /// <summary>Lets the UI thread run until done holds, for up to 30 s.</summary>
    public static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 600 && !done(); i++)
        {
            await Task.Delay(50);
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        }

        Assert.True(done());
    }
}

/// <summary>Two linked pseudo-terminals from socat: the program opens ProgramEnd, the radio RadioEnd.</summary>
public sealed class SerialLine : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("firmware-").FullName;
    public string ProgramEnd => Path.Combine(Folder, "program");
    public string RadioEnd => Path.Combine(Folder, "radio");
    public ConcurrentQueue<string> RadioLog { get; } = new();
    private readonly Process socat;

    public SerialLine()
    {
        socat = Process.Start("socat", $"pty,raw,echo=0,link={ProgramEnd} pty,raw,echo=0,link={RadioEnd}");
        for (var i = 0; i < 100 && !(File.Exists(ProgramEnd) && File.Exists(RadioEnd)); i++)
            System.Threading.Thread.Sleep(50);
    }

    /// <summary>Starts the radio stand-in on RadioEnd; it writes what it receives into Folder.</summary>
    public RadioStandIn.Radio StartRadio(byte startByte = (byte)'C')
    {
        var radio = new RadioStandIn.Radio(RadioEnd, Folder, startByte) { Print = RadioLog.Enqueue };
        Task.Run(radio.Run);
        return radio;
    }

    public void Dispose()
    {
        socat.Kill();
        socat.WaitForExit();
        Directory.Delete(Folder, true);
    }
}
