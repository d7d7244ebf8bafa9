using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls.Notifications;
using Avalonia.Headless.XUnit;
using FirmwareUpgrade.Models;
using FirmwareUpgrade.Util;
using FirmwareUpgrade.ViewModels;
using FirmwareUpgrade.Views;
using Xunit;
using static FirmwareUpgrade.Tests.Harness;

namespace FirmwareUpgrade.Tests;

public class UpgradeTests
{
    private const string Success = "Download firmware successfully", Fail = "Download firmware fail";

    /// <summary>Chooses the port, the model and a file of random bytes, and presses DownLoad.</summary>
    private static (MainWindow, MainWindowViewModel, byte[]) Download(SerialLine line, string model, string file, int size)
    {
        var (window, viewModel) = OpenWindow();
        var image = new byte[size];
        new Random(size).NextBytes(image);
        File.WriteAllBytes(file, image);
        viewModel.Port = new VMItem(line.ProgramEnd, line.ProgramEnd);
        viewModel.SpecModel = viewModel.SpecList.Single(s => s.Id == model);
        viewModel.FilePath = file;
        viewModel.UpgradeCommand.Execute(null);
        return (window, viewModel, image);
    }

    [AvaloniaFact]
    public async Task Ymodem_upgrade_sends_the_image_between_1111_and_4444()
    {
        using var line = new SerialLine();
        using var radio = line.StartRadio();
        var (window, viewModel, image) = Download(line, "HA2", Path.Combine(Path.GetTempPath(), "ha2.bin"), 3000);

        await Until(() => line.RadioLog.Contains("new firmware starts") && ShowsNotification(window, Success, NotificationType.Success));

        Assert.Equal(new[] { "upgrade requested", "received ha2.bin 3000 bytes", "new firmware starts" }, line.RadioLog);
        Assert.Equal(image, File.ReadAllBytes(Path.Combine(line.Folder, "ha2.bin")));
        Assert.Equal(100, viewModel.CurrentProgress);
        Assert.True(viewModel.CanUpgrade);
    }

    [AvaloniaFact]
    public async Task Ymodem_upgrade_of_RM15_uses_128_byte_blocks_and_handshake_0()
    {
        using var line = new SerialLine();
        using var radio = line.StartRadio(startByte: 0x00);
        var (_, _, image) = Download(line, "RM15", Path.Combine(Path.GetTempPath(), "rm15.bin"), 1000);

        await Until(() => line.RadioLog.Contains("received rm15.bin 1000 bytes"));

        Assert.Equal(image, File.ReadAllBytes(Path.Combine(line.Folder, "rm15.bin")));
    }

    [AvaloniaFact]
    public async Task Command_protocol_upgrade_flashes_the_dpl_image()
    {
        using var line = new SerialLine();
        using var radio = line.StartRadio();
        var (window, viewModel, image) = Download(line, "H1", Path.Combine(Path.GetTempPath(), "h1.dpl"), 1300);

        await Until(() => viewModel.CanUpgrade);

        Assert.Equal(new[] { "flashed 1300 bytes" }, line.RadioLog);
        Assert.Equal(image, File.ReadAllBytes(Path.Combine(line.Folder, "flash.dpl")));
        Assert.Equal(100, viewModel.CurrentProgress);
        Assert.True(ShowsNotification(window, Success, NotificationType.Success));
    }

    [AvaloniaTheory]
    [InlineData("HA2", "silent.bin")]
    [InlineData("H1", "silent.dpl")]
    public async Task Upgrade_with_no_radio_reports_failure_and_gives_the_controls_back(string model, string file)
    {
        using var line = new SerialLine();
        var (window, viewModel, _) = Download(line, model, Path.Combine(Path.GetTempPath(), file), 600);
        Assert.False(viewModel.CanUpgrade);

        await Until(() => viewModel.CanUpgrade && ShowsNotification(window, Fail, NotificationType.Error));
    }

    [AvaloniaFact]
    public async Task Radio_feedback_reaches_DeviceFeedback_as_text()
    {
        using var line = new SerialLine();
        var viewModel = new MainWindowViewModel();
        var serial = (SerialPortUtil)typeof(MainWindowViewModel).GetField("serial",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(viewModel)!;
        var feedback = new StringBuilder();
        serial.DeviceFeedback = text => { lock (feedback) feedback.Append(text); };
        viewModel.InitSerialDownloadStream();
        Assert.True(serial.SerialOpen(line.ProgramEnd));
        using var radioEnd = new FileStream(line.RadioEnd, FileMode.Open);

        radioEnd.Write("!"u8);
        radioEnd.Flush();
        await Until(() => serial.serialFeedbackStatus == SerialPortUtil.SerialFeedbackStatus.Normal);
        radioEnd.Write("Bootloader V1.0"u8);
        radioEnd.Flush();

        await Until(() => { lock (feedback) return feedback.ToString() == "Bootloader V1.0"; });
        serial.SerialClose();
    }

    [Fact]
    public void Crc16Ccitt_with_zeros_gives_the_XMODEM_check_value()
    {
        Assert.Equal(0x31C3, new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksum("123456789"u8.ToArray()));
    }
}
