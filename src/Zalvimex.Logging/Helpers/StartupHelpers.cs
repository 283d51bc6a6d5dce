/*
 * Registers the caller's factory as a singleton, so the settings that ConfigureLogger resolves are
 * built once, on first request.
 */
using Microsoft.Extensions.DependencyInjection;

using Zalvimex.Logging.Appenders;

namespace Zalvimex.Logging.Helpers;

public static class StartupHelpers
{
  public static void RegisterLogging(this IServiceCollection services, Func<IServiceProvider, LogApiAppenderSettings> settingsFactory)
  {
    services.AddSingleton(settingsFactory);
  }
}
