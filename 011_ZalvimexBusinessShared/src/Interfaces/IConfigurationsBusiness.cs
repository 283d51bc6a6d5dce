using Zalvimex.Common.Shared.Configuration;

namespace Zalvimex.Business.Shared.Interfaces;

public interface IConfigurationsBusiness
{
    /// <summary>
    /// Loads the user's settings without taking a device identifier.
    /// </summary>
    Task LoadUserConfigurationAsync();

    Task SaveUserConfigurationAsync(UserSettings userSettings);
}
