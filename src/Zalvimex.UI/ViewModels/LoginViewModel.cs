using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Zalvimex.Authentication.Shared.Interfaces;

namespace Zalvimex.ViewModels;

/// <summary>
///     Sign-in area of the application. Holds the single "sign in" command that starts the
///     login through the tokens manager.
/// </summary>
public partial class LoginViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    #region Private Vars

    private readonly ILogger<LoginViewModel> _logger;
    private readonly ITokensManager _tokensManager;

    #endregion

    #region Constructors

    /// <summary>
    ///     Initializes a new instance of the <see cref="LoginViewModel" /> class.
    /// </summary>
    public LoginViewModel(ILogger<LoginViewModel> logger, ITokensManager tokensManager)
    {
        _logger = logger;
        _tokensManager = tokensManager;
    }

    #endregion

    #region Commands

    /// <summary>
    ///     Run the interactive login flow.
    /// </summary>
    [RelayCommand]
    public async Task Login()
    {
        // Control returns only when the tokens manager finishes, so errors from the login
        // propagate to the command.
        await _tokensManager.LoginAsync();
    }

    #endregion
}
