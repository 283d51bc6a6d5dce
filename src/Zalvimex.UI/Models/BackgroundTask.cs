/*
 * Holds the observable progress state of one task of a given type and decides whether a disconnect
 * should be acted on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Modbus.Shared.Models.Enums;

namespace Zalvimex.Models;

public partial class BackgroundTask : ObservableObject
{
    [ObservableProperty]
    public BackgroundTaskType type;

    [ObservableProperty]
    public bool inProgress;

    [ObservableProperty]
    public int percent;

    [ObservableProperty]
    public string additionalData;

    [ObservableProperty]
    public bool handleDisconnect;

    public bool ShouldHandleDisconnect()
    {
        // Reduces to !InProgress || HandleDisconnect: an idle task yields true, a running one only
        // when HandleDisconnect is set.
        return !InProgress || (InProgress && HandleDisconnect);
    }
}
