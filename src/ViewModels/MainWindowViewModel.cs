/*
 * Drives a firmware upgrade window: it lists serial ports, offers a fixed set of device specs,
 * lets the user pick a firmware file and sends that file to the device. Upgrade checks the port,
 * spec and file, then dispatches on the spec's ProtocolType: 0 takes the Ymodem path, 3 takes the
 * CustomProtocol path. The Ymodem path uses the shared serial helper to send UserOption before the
 * transfer and, through SendFinish, another text after it. Both transfer objects report back
 * through DownloadProgress and DownloadFinish, which update the bound progress, reset CanUpgrade
 * and show notifications.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using FirmwareUpgrade.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using FirmwareUpgrade.Util;
using Ursa.Controls;
using NotificationType = Avalonia.Controls.Notifications.NotificationType;
using NotificationPosition = Avalonia.Controls.Notifications.NotificationPosition;

namespace FirmwareUpgrade.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty] private ObservableCollection<VMItem>? _portList;
    [ObservableProperty] private VMItem? _port;
    /// <summary>
    /// Changing the spec raises ShowAlertMsg. Reading it clears FilePath and reloads AlertMsg, so
    /// choosing a spec discards any file already picked.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ShowAlertMsg))] private SpecModel _specModel;
    [ObservableProperty] private double _currentProgress;
    [ObservableProperty] public bool _showProgressBar;
    [ObservableProperty] public bool _canUpgrade;
    [ObservableProperty] private string _alertMsg = "";
    public bool ShowAlertMsg => _IsShowAlertMsg();
    public ICommand RefreshPortCommand { get; set; }
    public List<SpecModel> SpecList { get; }

    private SerialPortUtil serial;
    /// <summary>
    /// Sent over the port just before a Ymodem transfer starts.
    /// </summary>
    private string UserOption = "1111";

    private static FilePickerFileType BinFile { get; } = new("Bin Files")
    {
        Patterns = new[] { "*.bin" },
        AppleUniformTypeIdentifiers = new[] { "public.bin" },
        MimeTypes = new[] { "application/x-binary" }
    };

    /// <summary>
    /// Picked in OpenFile instead of BinFile for the H1 and NR40 specs.
    /// </summary>
    private static FilePickerFileType DplFile { get; } = new("Dpl Files")
    {
        Patterns = new[] { "*.dpl" },
        AppleUniformTypeIdentifiers = new[] { "public.dpl" },
        MimeTypes = new[] { "application/x-binary" }
    };

    public WindowNotificationManager NotificationManager { get; set; }

    public MainWindowViewModel()
    {
        serial = new SerialPortUtil();

        RefreshPortCommand = new RelayCommand(LoadPortList);
        CanUpgrade = true;
        SpecList = GetSpecList();

        LoadPortList();
    }
    
    [ObservableProperty]
    public string? _filePath;
    public string fileContent;
    [RelayCommand]
    private async void Selected(IReadOnlyList<string> paths)
    {
        // Reads the whole text of the current FilePath into fileContent, and only when a path is
        // set.
        if (!string.IsNullOrEmpty(FilePath))
        {
            fileContent = await File.ReadAllTextAsync(FilePath);
        }
    }

    [RelayCommand]
    private async void OpenFile()
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
            && desktop.MainWindow != null)
        {
            var FileFilter = BinFile;
            var FilterTitle = "select bin file";
            if (SpecModel != null)
            {
                // H1 and NR40 are the two specs with ProtocolType 3 in GetSpecList, so they take
                // .dpl files and the rest take .bin.
                if (SpecModel.Id == "H1" || SpecModel.Id == "NR40")
                {
                    FileFilter = DplFile;
                    FilterTitle = "select dpl file";
                }
            }

            var files = await desktop.MainWindow.StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions
                {
                    AllowMultiple = false,
                    FileTypeFilter = new[]
                    {
                        FileFilter
                    },
                    Title = FilterTitle
                });

            // A cancelled picker returns no file, which leaves FilePath null, and Upgrade then
            // refuses to run.
            var file = files.FirstOrDefault();
            FilePath = file?.TryGetLocalPath();
        }
    }

    private bool _IsShowAlertMsg()
    {
        // This getter has a side effect. Each read of ShowAlertMsg empties FilePath and looks up a
        // spec-specific alert key, for example "UpdateFirmwareAlert-HA2", falling back to the
        // generic key when there is no spec Id.
        FilePath = "";
        if (SpecModel != null && SpecModel.Id != null)
            AlertMsg = AppConfig.GetValue("UpdateFirmwareMode:UpdateFirmwareAlert-" + SpecModel.Id);
        else
            AlertMsg = AppConfig.GetValue("UpdateFirmwareMode:UpdateFirmwareAlert");
        return SpecModel != null;
    }

    [RelayCommand]
    private async void Upgrade()
    {
        if (Port == null || string.IsNullOrEmpty(Port.Value))
        {
            await ShowNotificationMsg("Serial port is not connected", NotificationType.Error);
            return;
        }

        if (SpecModel == null)
        {
            await ShowNotificationMsg("Operation aborted: No Spec specified", NotificationType.Error);
            return;
        }

        if (string.IsNullOrWhiteSpace(FilePath))
        {
            await ShowNotificationMsg("No firmware to upgrade has been selected", NotificationType.Error);
            return;
        }

        // Any ProtocolType other than 0 or 3 passes the checks but starts no transfer.
        if (SpecModel.ProtocolType == 0/*Ymodem*/)
        {
            Ymodem();
        }
        else if (SpecModel.ProtocolType == 3/*CustomProtocol*/)
        {
            CustomProtocol();
        }
    }

    private async void Ymodem()
    {
        CanUpgrade = false;

        try
        {
            ShowProgressBar = true;
            InitSerialDownloadStream();
            // If the port cannot open, this returns early, and the finally block still sets
            // CanUpgrade back to true.
            if (!serial.SerialOpen(Port.Value))
            {
                CanUpgrade = true;
                return;
            }

            CanUpgrade = false;
            Task.Delay(100).Wait();
            // The option text goes out on its own short session, and the port is closed again
            // before Ymodem opens it by name.
            serial.SendText(UserOption);
            Task.Delay(100).Wait();
            serial.SerialClose();
            Task.Delay(100).Wait();

            // The fallbacks apply when SpecModel or the value is null. For HA2, Stx 0x02 and
            // DataSize 1024 come from its spec entry.
            var ymodem = new Ymodem(SpecModel?.Stx ?? 0x01, SpecModel?.DataSize ?? 128, SpecModel?.HandShake)
            {
                Path = FilePath,
                PortName = Port.Label,
                BaudRate = SpecModel?.BaudRate ?? 115200,
                DownloadProgress = DownloadProgress,
                DownloadResult = DownloadFinish
            };

            // The upload runs on a pool thread. Progress and the result come back through the
            // DownloadProgress and DownloadResult callbacks.
            await Task.Run(() => { ymodem.YmodemUploadFile(); });

            // Runs only after a successful upload. An exception skips it and shows the failure
            // notification instead.
            SendFinish();
        }
        catch (Exception)
        {
            await ShowNotificationMsg("Download firmware fail", NotificationType.Error);
        }
        finally
        {
            CanUpgrade = true;
        }
    }

    private async void CustomProtocol()
    {
        CanUpgrade = false;
        ShowProgressBar = true;
        // Unlike Ymodem, this path has no try/finally, so CanUpgrade returns to true only when
        // DownloadFinish is called.
        var customProtocol = new CustomProtocol(SpecModel?.BaudRate??115200, FilePath, Port.Value)
        {
            SpecName = SpecModel?.Id,
            DownloadProgress = DownloadProgress,
            DownloadResult = DownloadFinish
        };

        await Task.Run(() =>
        {
            customProtocol.CustomProtocolUploadFile();
        });
    }

    private void SendFinish()
    {
        //关闭串口
        serial.SerialClose();
        Task.Delay(100).Wait();

        //重启串口
        serial.SerialOpen(Port.Label);
        // Sends the post-transfer text "4444" on a fresh session opened by Port.Label. Ports are
        // built with the same name for both VMItem arguments.
        serial.SendText("4444");
        Task.Delay(100).Wait();
        serial.SerialClose();
    }

    private async Task DownloadProgress(int prog)
    {
        ShowProgressBar = true;
        CurrentProgress = prog;
    }

    private async Task DownloadFinish(ReturnResult result)
    {
        // Re-enables upgrading for either result. The outcome only changes the notification type.
        CanUpgrade = true;
        if (result.Success)
        {
            await ShowNotificationMsg(result.ResultMessage, NotificationType.Success);
        }
        else
        {
            await ShowNotificationMsg(result.ResultMessage, NotificationType.Error);
        }
    }

    private void LoadPortList()
    {
        if (serial == null)
        {
            serial = new SerialPortUtil();
        }

        // Remembers the selected port's value, so the same port can be reselected after the list
        // is rebuilt.
        var portTemp = Port?.Value ?? "";

        PortList = new ObservableCollection<VMItem>();
        var portArray = serial.SerialCheck();
        foreach (var l in portArray)
        {
            PortList.Add(new VMItem(l, l));
        }

        // If the port is gone from the new list, Port is left as it was.
        if (!string.IsNullOrEmpty(portTemp) && PortList.Any(l => l.Value == portTemp))
        {
            Port = PortList.First(l => l.Value == portTemp);
        }
    }

    /// <summary>
    /// Gives serial, created here if it is missing, the model's baud rate and both handlers.
    /// </summary>
    public virtual void InitSerialDownloadStream()
    {
        if (serial == null)
        {
            serial = new SerialPortUtil();
        }
        serial.BaudRate = SpecModel?.BaudRate ?? 115200;
        serial.ConnectFunc = HandleConnectEvent;
        // The receive handler forwards device text to serial.DeviceFeedback.
        serial.ReciverFeedbackFunc = HandleReciverReadyDownloadEvent;
    }

    public virtual async Task HandleConnectEvent(byte[] buffer)
    {
        serial.serialFeedbackStatus = SerialPortUtil.SerialFeedbackStatus.Normal;
        await Task.CompletedTask;
    }

    public virtual async Task HandleReciverReadyDownloadEvent(byte[] e)
    {
        try
        {
            var rec = DataConvertUtil.BytesToStr(e, 0, e.Length);
            // When this marker line arrives, the handler pauses 500 ms before forwarding the text.
            if (rec.Contains("4========================================================"))
            {
                Task.Delay(500).Wait();
            }

            serial.DeviceFeedback?.Invoke(rec);
        }
        catch (Exception e1)
        {
            // Decoding or feedback errors are logged and swallowed, so the serial receive path
            // does not see them.
            LogsUtil.Error(e1.ToString());
        }

        await Task.CompletedTask;
    }

    public async Task ShowNotificationMsg(string msg, NotificationType type)
    {
        if (NotificationManager != null)
        {
            NotificationManager.Position = NotificationPosition.TopCenter;
        }

        // With no manager assigned, nothing is shown. Otherwise the message appears top-centre and
        // expires after 10 seconds.
        NotificationManager?.Show(new Ursa.Controls.Notification("", msg), type: type,
            showIcon: true, showClose: true, expiration:TimeSpan.FromSeconds(10));
    }

    private List<SpecModel> GetSpecList()
    {
        // The order here is the order the user sees. Entries without Stx, DataSize, ProtocolType
        // or HandShake keep SpecModel's defaults, and RM15 passes HandShake 0x00 to Ymodem.
        return new List<SpecModel>()
        {
            new SpecModel() { Name = "Mivazo HA2", Id = "HA2", Stx = 0x02, DataSize = 1024 },
            new SpecModel() { Name = "EZTalk 2S", Id = "RA88" },
            new SpecModel() { Name = "EZTalk 4S/EZTalk 64S", Id = "EZTALK" },
            new SpecModel() { Name = "EZTalk 5/EZTalk 65", Id = "EZTALK5", Stx = 0x02, DataSize = 1024 },
            new SpecModel() { Name = "H1", Id = "H1", ProtocolType = 3/*CustomProtocol*/ },
            new SpecModel() { Name = "HA1G", Id = "HA1G", Stx = 0x02, DataSize = 1024 },
            new SpecModel() { Name = "HA1UV", Id = "HA1UV", Stx = 0x02, DataSize = 1024 },
            new SpecModel() { Name = "HD2", Id = "HD2", Stx = 0x02, DataSize = 1024 },
            new SpecModel() { Name = "MateTalk C3/C63", Id = "C3" },
            new SpecModel() { Name = "NR40", Id = "NR40", ProtocolType = 3/*CustomProtocol*/ },
            new SpecModel() { Name = "RB48D", Id = "RB48D", Stx = 0x02, DataSize = 1024 },
            new SpecModel() { Name = "RB58/RB658", Id = "RB58" },
            new SpecModel() { Name = "RM15", Id = "RM15", HandShake = 0x00 },
        };
    }
}
