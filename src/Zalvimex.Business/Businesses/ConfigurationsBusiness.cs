/*
 * Keeps a local user settings JSON file in step with the gateway. Loading fetches the stored
 * configuration and writes its raw JSON into the platform config directory. Saving wraps the
 * settings, patches them to the gateway and, on success, reloads so the file holds what the
 * gateway returns. Load and save failures are logged, and in those cases the local file is left as
 * it was.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Requests.Configuration;
using System.Text.Json;

namespace Zalvimex.Business.Businesses
{
    public class ConfigurationsBusiness : IConfigurationsBusiness
    {
        /// <summary>
        /// Joined with the platform config directory to form the full path of the local file.
        /// </summary>
        public static readonly string UserConfigurationFile = "appsettings.user.json";

        private readonly ILogger<ConfigurationsBusiness> _logger;
        private readonly IGatewayService _gatewayService;

        public ConfigurationsBusiness(
            ILogger<ConfigurationsBusiness> logger,
            IGatewayService gatewayService)
        {
            _logger = logger;
            _gatewayService = gatewayService;
        }

        private string GetUserConfigurationFilePath()
        {
            string dir = ZalvimexPlatform.Paths.ConfigDirectory;

            return Path.Combine(dir, UserConfigurationFile);
        }

        /// <summary>
        /// File.CreateText truncates any existing file, so each write replaces the whole document
        /// rather than appending to it.
        /// </summary>
        private void WriteUserConfiguration(string data)
        {
            using (StreamWriter sw = File.CreateText(GetUserConfigurationFilePath()))
            {
                sw.Write(data);
            }
        }

        public async Task LoadUserConfigurationAsync()
        {
            var config = await _gatewayService.GetUserConfigurationAsync();

            if (!config.IsSuccess())
            {
                _logger.LogError("Failed to load user configuration");
                return;
            }

            // A successful response with no data or no Content returns without writing, so the
            // previous file content stays in place.
            var content = config.data?.Content;

            if (content is null)
            {
                return;
            }

            // GetRawText writes the root element's JSON text as received, with no reshaping.
            WriteUserConfiguration(content.RootElement.GetRawText());
        }

        /// <summary>
        /// Settings are wrapped in AppSettings before being sent, then re-downloaded so the local
        /// file matches what the gateway stored. A refused save is reported and not reloaded.
        /// </summary>
        public async Task<bool> SaveUserConfigurationAsync(UserSettings userSettings)
        {
            var zalvimexSettings = new AppSettings<UserSettings>(userSettings);

            LocalConfigurationDTO dto = new LocalConfigurationDTO
            {
                Content = JsonSerializer.SerializeToDocument(zalvimexSettings)
            };

            var result = await _gatewayService.PatchUserConfigurationAsync(dto);

            if (!result.IsSuccess())
            {
                _logger.LogError("Failed to save user configuration");
                return false;
            }

            // If this reload fails it only logs; the save still reports true because the patch
            // itself succeeded.
            await LoadUserConfigurationAsync(); // reload to update local configuration
            return true;
        }
    }
}
