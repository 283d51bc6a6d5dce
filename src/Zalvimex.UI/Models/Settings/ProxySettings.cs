/*
 * Observable proxy address and optional credentials as entered; each value may be null.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Zalvimex.Models.Settings;

public partial class ProxySettings : ObservableObject
{
    [ObservableProperty]
    public string? proxyUri;

    [ObservableProperty]
    public string? user;

    [ObservableProperty]
    public string? password;
}
