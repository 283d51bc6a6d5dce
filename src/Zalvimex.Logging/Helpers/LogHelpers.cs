/*
 * Sets up log4net and offers static helpers around it. ConfigureLog4Net stores the logs directory
 * in the global context and then loads the embedded XML configuration into the entry assembly's
 * repository. ConfigureLogger attaches a debug appender when asked, plus a LogApiAppender, to the
 * root logger. Values stored through SetGlobalContext are read back as properties by the debug
 * layout and, for USER, by LogApiAppender. Switching the root level raises OnRootLevelChanged, and
 * the message helpers prefix each message with the caller's member name and line.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

using Microsoft.Extensions.DependencyInjection;

using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Logging.Appenders;
using Zalvimex.Logging.Models.Events;

namespace Zalvimex.Logging.Helpers;

public static class LogHelpers
{
  #region Private Fields
  /// <summary>
  /// Caller member name, caller line and message: for example "Load", 42 and "done" give "Load:42
  /// done".
  /// </summary>
  private static readonly string GenericMessageFormat = "{0}:{1:D} {2}";
  #endregion Private Fields

  /// <summary>
  ///   Global Contex is a log4net.GlobalContext.Properties class.
  ///     "Ideal" for saving type value or other properties inside a log, like the log folder path
  /// </summary>
  public const string LogsDirectoryProperty = "LogsDirectory";

  /// <summary>
  /// Through ToString(), each name is the key of a property in log4net's global context, matching
  /// %property{USER}, %property{OUID} and %property{ENV} in the debug layout.
  /// </summary>
  public enum GlobalContextKeys
  {
    USER = 0,
    OUID = 1,
    ENV = 2
  }

  /// <summary>
  /// Only DEBUG and INFO have an effect in ChangeRootLevel.
  /// </summary>
  public enum LogLevels
  {
    ERROR = 0,
    WARNING = 1,
    INFO = 2,
    DEBUG = 3
  }
  public static event EventHandler<RootLevelEventArgs>? OnRootLevelChanged = null;

  public static void ConfigureLog4Net(string logsDirectory)
  {
    // Set before the configuration is loaded, so the value is already in place when the
    // configuration is read.
    GlobalContext.Properties[LogsDirectoryProperty] = logsDirectory;

    // The configuration comes from a resource embedded in this assembly; if it is absent, startup
    // throws instead of running unconfigured.
    using var configurationStream = typeof(LogHelpers).Assembly
      .GetManifestResourceStream("Zalvimex.Logging.log4net.config") ??
      throw new InvalidOperationException("Embedded log4net configuration not found");

    _ = XmlConfigurator.Configure(
      LogManager.GetRepository(Assembly.GetEntryAssembly() ?? typeof(LogHelpers).Assembly),
      configurationStream);
  }

  /// <summary>
  ///   Configures the root logger with a DebugAppender and forwards log batches to LogAPI.
  /// </summary>
  /// <param name="serviceProvider">The dependency injection container; must register LogApiAppenderSettings and IProxyClient.</param>
  /// <param name="addDebugAppender">
  ///   When <c>true</c> (development), a DebugAppender is added in addition to LogApiAppender.
  /// </param>
  public static void ConfigureLogger(IServiceProvider serviceProvider, bool addDebugAppender)
  {
    // The cast throws if the repository is not a log4net Hierarchy.
    var root = ((Hierarchy)LogManager.GetRepository()).Root;

    if (root is IAppenderAttachable appenderAttachable)
    {
      if (addDebugAppender)
      {
        var debugLayout = new PatternLayout
        {
          ConversionPattern = "%-6date [%-5level] [%property{OUID}] [%property{ENV}] [%property{USER}] [%5.5thread] [%property{NDC}] %message%newline"
        };
        // The pattern is applied only when ActivateOptions runs, so this call must follow the
        // assignment.
        debugLayout.ActivateOptions();

        var debugAppender = new DebugAppender { Name = "console", Layout = debugLayout };
        debugAppender.ActivateOptions();

        appenderAttachable.AddAppender(debugAppender);
      }

      // GetRequiredService throws when either dependency is not registered.
      var appender = new LogApiAppender(
        settings: serviceProvider.GetRequiredService<LogApiAppenderSettings>(),
        proxyClient: serviceProvider.GetRequiredService<IProxyClient>())
      {
        Name = "logapi"
      };

      // Starts the appender's background send loop; without it, events only pile up in its bounded
      // queue.
      appender.ActivateOptions();

      appenderAttachable.AddAppender(appender);
    }
  }
  public static void SetGlobalContext(GlobalContextKeys key, string value) =>
   GlobalContext.Properties[key.ToString()] = value;
  /// <summary>
  ///     Get the current log file based on the root element
  /// </summary>
  /// <returns>
  ///     A string value or empty string
  /// </returns>
  public static string GetLogFileName() => ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().FirstOrDefault()?.File ?? string.Empty;

  /// <summary>
  /// True only when the root level is exactly Debug; a lower level such as All gives false.
  /// </summary>
  public static bool IsRootDebug()
  {
    var logger = ((Hierarchy)LogManager.GetRepository()).Root;
    return Level.Debug == logger.Level;
  }

  public static void ChangeRootLevel(LogLevels logLevel)
  {
    var logger = ((Hierarchy)LogManager.GetRepository()).Root;

    // Any other value leaves the level unchanged and raises no event.
    switch (logLevel)
    {
      case LogLevels.DEBUG:
        logger.Level = Level.Debug;
        // Raised after the level is set, with a null sender because the class is static.
        OnRootLevelChanged?.Invoke(null, new RootLevelEventArgs { LogLevel = logLevel });
        break;
      case LogLevels.INFO:
        logger.Level = Level.Info;
        OnRootLevelChanged?.Invoke(null, new RootLevelEventArgs { LogLevel = logLevel });
        break;
    }
  }

  public static void FatalMessage(string logCategory, string message,
    [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) =>
    LogManager.GetLogger(logCategory).FatalFormat(GenericMessageFormat, callerName, callerLine, message);

  public static void ErrorMessage(string logCategory, string message,
    [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) =>
    LogManager.GetLogger(logCategory).ErrorFormat(GenericMessageFormat, callerName, callerLine, message);

  public static void WarningMessage(string logCategory, string message,
    [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) =>
    LogManager.GetLogger(logCategory).WarnFormat(GenericMessageFormat, callerName, callerLine, message);

  public static void InfoMessage(string logCategory, string message,
    [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) =>
    LogManager.GetLogger(logCategory).InfoFormat(GenericMessageFormat, callerName, callerLine, message);

  public static void DebugMessage(string logCategory, string message,
    [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) =>
    LogManager.GetLogger(logCategory).DebugFormat(GenericMessageFormat, callerName, callerLine, message);
}
