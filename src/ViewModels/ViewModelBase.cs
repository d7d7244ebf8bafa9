/*
 * Base view model on ObservableObject, offering overridable hooks for language changes, property
 * notification and disposal. All of them do nothing beyond delegating to the toolkit base.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FirmwareUpgrade.ViewModels;

public class ViewModelBase : ObservableObject
{
    /// <summary>
    /// Hides the ObservableObject event but hands each handler on to it, so bindings hear OnPropertyChanged below.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged
    {
        add => base.PropertyChanged += value;
        remove => base.PropertyChanged -= value;
    }

    protected ViewModelBase()
    {
    }

    protected virtual void OnGlobalLanguageChanged(object? sender, EventArgs e)
    {
    }
    
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
    /// <summary>
    /// Calls Dispose(true) and suppresses finalization, so subclasses put their cleanup in the
    /// virtual overload.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
