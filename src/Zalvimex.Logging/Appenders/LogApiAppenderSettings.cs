namespace Zalvimex.Logging.Appenders;

public sealed class LogApiAppenderSettings
{
  public required Uri EndpointUri { get; init; }
  public required string AppVersion { get; init; }
  public required string Environment { get; init; }
  public required string InstallationId { get; init; }

  /// <summary>
  /// Resolves the OIDC access token to attach as the Authorization header,
  /// called for every send. Returns <c>null</c> to send without authentication.
  /// </summary>
  public Func<string?> AccessTokenProvider { get; init; } = () => null;

  /// <summary>
  /// Maximum log events held in memory while the backend is unreachable.
  /// Must not be larger than half of LogAPIs <c>MaximumBatchSize</c> so a full queue can always be
  /// sent across two batches (LogAPI answers an oversized batch with 413).
  /// </summary>
  public int QueueCapacity { get; init; } = 10000;

  /// <summary>How often queued log events are flushed to the backend.</summary>
  public TimeSpan FlushInterval { get; init; } = TimeSpan.FromSeconds(15);

  /// <summary>Retry delay after the first delivery failure, doubling (capped) on each consecutive failure.</summary>
  public TimeSpan MinBackoff { get; init; } = TimeSpan.FromSeconds(5);
  /// <summary>
  /// Upper bound of the doubling retry delay, which also applies while the backend is unreachable
  /// for long periods.
  /// </summary>
  public TimeSpan MaxBackoff { get; init; } = TimeSpan.FromMinutes(5);
}
