using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Data;
using Avalonia.Headless.XUnit;
using FirmwareUpgrade.Models;
using FirmwareUpgrade.ViewModels;
using Ursa.Controls;
using Xunit;
using static FirmwareUpgrade.Tests.Harness;

namespace FirmwareUpgrade.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public void Window_lists_the_models_and_shows_the_chosen_models_note()
    {
        var (window, viewModel) = OpenWindow();
        viewModel.FilePath = "/tmp/old.bin";

        viewModel.SpecModel = viewModel.SpecList.Single(s => s.Id == "H1");

        Assert.Equal(13, viewModel.SpecList.Count);
        var banner = window.FindControl<Banner>("banner")!;
        Assert.True(banner.IsEffectivelyVisible);
        Assert.Contains("H1", (string)banner.Content!);
        Assert.Contains(".dpl", (string)banner.Content!);
        Assert.Equal("", viewModel.FilePath);
    }

    [AvaloniaFact]
    public async Task Download_with_something_missing_shows_what_is_missing()
    {
        var (window, viewModel) = OpenWindow();

        viewModel.UpgradeCommand.Execute(null);
        viewModel.Port = new VMItem("/dev/ttyUSB9", "/dev/ttyUSB9");
        viewModel.UpgradeCommand.Execute(null);
        viewModel.SpecModel = viewModel.SpecList[0];
        viewModel.UpgradeCommand.Execute(null);

        await Until(() => ShowsNotification(window, "Serial port is not connected", NotificationType.Error)
                          && ShowsNotification(window, "Operation aborted: No Spec specified", NotificationType.Error)
                          && ShowsNotification(window, "No firmware to upgrade has been selected", NotificationType.Error));
        Assert.True(viewModel.CanUpgrade);
    }

    [AvaloniaFact]
    public async Task Selected_reads_the_chosen_files_text()
    {
        var (_, viewModel) = OpenWindow();
        viewModel.FilePath = Path.GetTempFileName();
        await File.WriteAllTextAsync(viewModel.FilePath, "firmware notes");

        viewModel.SelectedCommand.Execute(null);

        await Until(() => viewModel.fileContent == "firmware notes");
    }

    private class RenamedViewModel : ViewModelBase
    {
        public string Name { get; private set; } = "old";
        public void Rename() { Name = "new"; OnPropertyChanged(nameof(Name)); }
    }

    [AvaloniaFact]
    public void A_view_models_own_OnPropertyChanged_reaches_its_bindings()
    {
        var viewModel = new RenamedViewModel();
        var text = new TextBlock { DataContext = viewModel, [!TextBlock.TextProperty] = new Binding(nameof(RenamedViewModel.Name)) };

        viewModel.Rename();

        Assert.Equal("new", text.Text);
    }
}
