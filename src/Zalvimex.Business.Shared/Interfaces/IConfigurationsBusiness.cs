using Zalvimex.Common.Shared.Configuration;

namespace Zalvimex.Business.Shared.Interfaces;

public interface IConfigurationsBusiness
{
    /// <summary>
    /// Loads the user's settings without taking a device identifier.
    /// </summary>
    Task LoadUserConfigurationAsync();

    /// <summary>
    /// False when the gateway did not store the settings; the local file is then left untouched.
    /// </summary>
    Task<bool> SaveUserConfigurationAsync(UserSettings userSettings);
}
