/*
 * Observable flag that shows whether a load is running; a new instance starts as Done.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Zalvimex.Models;

public partial class LoadState : ObservableObject
{
    [ObservableProperty]
    public States state;

    public LoadState()
    {
        State = States.Done;
    }

    public enum States
    {
        InProgress,
        Done
    }
}
