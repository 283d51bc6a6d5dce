using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Zalvimex.Views.UserControls;

public partial class CardsPageDot : ObservableObject
{
    /// <summary>
    /// Fixed at construction; only IsActive changes later.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Generates public IsActive with change notification so bound dots restyle.
    /// </summary>
    [ObservableProperty]
    private bool isActive;

    public CardsPageDot(int index) => Index = index;
}
