using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FirmwareUpgrade.ViewModels;

public class ViewModelBase : ObservableObject
{
    /// <summary>
    /// Hides the ObservableObject event; OnPropertyChanged below raises only this one.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    protected ViewModelBase()
    {
    }

    protected virtual void OnGlobalLanguageChanged(object? sender, EventArgs e)
    {
    }
    
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void Dispose(bool disposing)
    {
    }
    /// <summary>
    /// Calls Dispose(true), then skips finalization.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
