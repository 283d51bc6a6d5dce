using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Channels;

using log4net.Appender;
using log4net.Core;

using LogAPI.Domain.Constants;
using LogAPI.Domain.Models.Dtos;

using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Logging.Helpers;

namespace Zalvimex.Logging.Appenders;

/// <summary>
///   log4net appender that batches log events and posts them to the LogAPI log-entries endpoint on a background
///   thread. Successfully sent log events are discarded; unsent log events are held while the backend is down and
///   the batch is retried with backoff.
/// </summary>
public sealed class LogApiAppender : AppenderSkeleton
{
  /// <summary>
  /// Estimated JSON overhead per entry: fixed JSON structure overhead (keys, braces, commas, quotes)
  /// plus encoding overhead for special characters and escape sequences.
  /// Empirically sized at ~200 chars to avoid underestimate-induced backend 400s.
  /// </summary>
  private const int EntryOverheadChars = 200;
  /// <summary>
  /// A batch is closed at 100 entries or when the estimated body would exceed MaxBodyChars,
  /// whichever comes first.
  /// </summary>
  private const int MaxEntriesPerSend = LogIngestionLimits.MaxEntriesPerBatch;
  private const int MaxBodyChars = LogIngestionLimits.MaxBatchChars;

  private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(3);

  private readonly LogApiAppenderSettings _settings;
  private readonly HttpClient _httpClient;
  private readonly Channel<LogEntryPost> _queue;

  private readonly CancellationTokenSource _stopping = new();
  private Task? _sender;
  // The batch the send loop holds, kept here so OnClose still sends it.
  private readonly List<LogEntryPost> _batch = new(MaxEntriesPerSend);

  //通过批量处理 log4net 日志事件并将其发送到 LogAPI 日志条目端点。
  public LogApiAppender(LogApiAppenderSettings settings, IProxyClient proxyClient)
  {
    _settings = settings;

    // The handler comes from the proxy client so log sends take the same proxy path as the rest of
    // the application.
    _httpClient = new HttpClient(proxyClient.CreateHttpClientHandler());
    _httpClient.Timeout = TimeSpan.FromSeconds(30);
    //使用New Channels库创建了一个有边界的环形缓冲区队列,支持批量处理和限流，降级策略是丢弃最旧的日志
    _queue = Channel.CreateBounded<LogEntryPost>(new BoundedChannelOptions(settings.QueueCapacity)
    {
      FullMode = BoundedChannelFullMode.DropOldest,
      SingleReader = true
    });

  }

  #region Lifecycle

  public override void ActivateOptions()
  {
    base.ActivateOptions();
    _sender = Task.Run(() => SendLoopAsync(_stopping.Token));
  }

  /// <summary>
  /// TryWrite never blocks the logging thread; when the queue is full, the oldest queued entry is
  /// dropped instead.
  /// </summary>
  protected override void Append(LoggingEvent loggingEvent) => _queue.Writer.TryWrite(ToEntry(loggingEvent));

  protected override void OnClose()
  {
    _stopping.Cancel();
    // Waits at most one second for the loop to stop, so the final send runs while the loop may
    // still be finishing.
    _ = _sender?.Wait(TimeSpan.FromSeconds(1));

    // Only one batch is sent at shutdown, the loop's batch topped up from the queue; anything
    // beyond it is lost.
    var lastBatch = TakeBatch(_batch);
    if (lastBatch.Count > 0)
    {
      using var timeout = new CancellationTokenSource(CloseTimeout);
      try
      {
        // Runs on the thread pool so a blocking wait here does not deadlock on a synchronization
        // context; the total is bounded by CloseTimeout.
        Task.Run(() => SendAsync(lastBatch, _settings.MinBackoff, timeout.Token)).Wait(CloseTimeout);
      }
      catch (AggregateException)
      {
        // Shutdown deadline reached: whatever is left in the queue dies with the process.
      }
    }

    _httpClient.Dispose();
    base.OnClose();
  }
  #endregion Lifecycle

  #region Background sending

  private async Task SendLoopAsync(CancellationToken stopping)
  {
    var batch = _batch;
    var backoff = _settings.MinBackoff;

    try
    {
      while (!stopping.IsCancellationRequested)
      {
        // Tops up the batch kept from a failed send rather than starting a new one, so retried
        // entries are sent first.
        _ = TakeBatch(batch);

        if (batch.Count == 0)
        {
          await Task.Delay(_settings.FlushInterval, stopping);
          continue;
        }

        var retryIn = await SendAsync(batch, backoff, stopping);
        if (retryIn is null)
        {
          // Sent, or failed for good — either way the batch is out of the way.
          batch.Clear();
          backoff = _settings.MinBackoff;

          // Skips the wait when at least a full batch is already queued, so a backlog drains
          // without pausing.
          if (_queue.Reader.Count < MaxEntriesPerSend)
          {
            await Task.Delay(_settings.FlushInterval, stopping); // flush interval.
          }
          continue;
        }

        // Could not reach the backend: keep the batch and probe again later with wider spacing.
        await Task.Delay(retryIn.Value, stopping);
        // Doubles after each failed send and is capped, for example 5, 10, 20 seconds up to 5
        // minutes.
        backoff = TimeSpan.FromTicks(Math.Min(backoff.Ticks * 2, _settings.MaxBackoff.Ticks));
      }
    }
    catch (OperationCanceledException)
    {
      // Shutdown requested: OnClose sends the batch in hand and what it can of the queue.
    }
    catch (ObjectDisposedException)
    {
    }
  }

  /// <summary>
  /// A single entry larger than MaxBodyChars is still taken when the batch is empty, so it cannot
  /// block the queue.
  /// </summary>
  private List<LogEntryPost> TakeBatch(List<LogEntryPost> batch)
  {
    var estimatedChars = batch.Sum(EstimatedChars);

    // Peeks before reading so an entry that does not fit stays queued for the next batch.
    while (batch.Count < MaxEntriesPerSend && _queue.Reader.TryPeek(out var entry))
    {
      var entryChars = EstimatedChars(entry);
      if (batch.Count > 0 && estimatedChars + entryChars > MaxBodyChars)
      {
        break;
      }

      _ = _queue.Reader.TryRead(out _);
      batch.Add(entry);
      estimatedChars += entryChars;
    }

    return batch;
  }

  /// <summary>
  /// Estimates the serialized JSON size of one entry, including per-entry overhead:
  /// fixed JSON structure overhead (keys, braces, commas, quotes), plus encoding overhead
  /// for special characters and escape sequences. An underestimate lets a body larger
  /// than the backend accepts through, producing rejected batches (and drowning the
  /// real logs in their own delivery failures), so the empirically sized per-entry
  /// overhead leans large than actual JSON encoding.
  /// </summary>
  private static int EstimatedChars(LogEntryPost entry)
    => EntryOverheadChars +
      (entry.Message?.Length ?? 0) +
      (entry.Exception?.Length ?? 0) +
      (entry.Logger?.Length ?? 0) +
      (entry.Thread?.Length ?? 0) +
      (entry.Context?.User?.Length ?? 0) +
      (entry.Context?.Ndc?.Length ?? 0);

  /// <summary>
  /// Sends a batch of log entries to the backend.
  /// Returns <c>null</c> when the batch has been handled (accepted, or irrecoverably bad — retrying identical
  /// content changes nothing) and can be discarded; otherwise returns the delay before the batch should
  /// be retried (delivery failures, and rejections backend deems delivery failure such as throttling).
  /// </summary>
  private async Task<TimeSpan?> SendAsync(List<LogEntryPost> batch, TimeSpan backoff, CancellationToken cancellationToken)
  {
    var body = new LogEntriesPost
    {
      Source = LogSource.ZalvimexLW,
      AppVersion = _settings.AppVersion,
      Environment = _settings.Environment,
      InstallationId = _settings.InstallationId,
      Entries = batch
    };

    try
    {
      using var request = new HttpRequestMessage(HttpMethod.Post, _settings.EndpointUri);
      request.Content = JsonContent.Create(body);

      var accessToken = GetAccessTokenOrNull();
      if (!string.IsNullOrEmpty(accessToken))
      {
        request.Headers.Authorization =
          new AuthenticationHeaderValue("Bearer", accessToken);
      }

      using var response = await _httpClient.SendAsync(request, cancellationToken);
      // Retry-After as a delta takes precedence; a date-form header or no header falls back to the
      // current backoff.
      if (response.StatusCode == HttpStatusCode.TooManyRequests)
      {
        // Backend is throttling: slow down and try again later.
        return response.Headers.RetryAfter?.Delta ?? backoff;
      }
      // HTTP 5xx, 404, 405 (LogAPI answers 404 while no log ingestion service is up, e.g. shortly
      // after a release) and 408 are delivery problems: the batch is kept and retried with backoff.
      // Any other status code means the batch itself is at fault: don't retry.
      return IsWorthSendingAgain(response.StatusCode) ? backoff : null;
    }
    catch (HttpRequestException)
    {
      return backoff; // Backend unreachable, or SSL rejected.
    }
    catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
    {
      return backoff; // HttpClient timeout, not a shutdown.
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      // Irrecoverable (e.g. serialization error): will not succeed on retry.
      return null;
    }
  }

  /// <summary>
  /// True for the responses that deserve another try at sending a batch.
  /// </summary>
  internal static bool IsWorthSendingAgain(HttpStatusCode statusCode) =>
    (int)statusCode >= 500 ||
    statusCode is HttpStatusCode.NotFound or HttpStatusCode.MethodNotAllowed or HttpStatusCode.RequestTimeout;

  private string? GetAccessTokenOrNull()
  {
    try
    {
      // A failing token provider does not stop delivery; the batch is then sent without
      // authentication.
      return _settings.AccessTokenProvider();
    }
    catch (Exception)
    {
      return null;
    }
  }

  #endregion Background sending

  #region Mapping

  /// <summary>
  /// The caps bound each entry's estimated size; Message is never null, and an empty exception
  /// string becomes null.
  /// </summary>
  private static LogEntryPost ToEntry(LoggingEvent loggingEvent) => new()
  {
    Timestamp = loggingEvent.TimeStampUtc,
    Severity = ToSeverity(loggingEvent.Level),
    Logger = Truncate(loggingEvent.LoggerName, LogIngestionLimits.MaxLoggerLength),
    Message = Truncate(loggingEvent.RenderedMessage, LogIngestionLimits.MaxMessageLength) ?? string.Empty,
    Exception = Truncate(loggingEvent.GetExceptionString() is { Length: > 0 } ex ? ex : null,
      LogIngestionLimits.MaxExceptionLength),
    Thread = Truncate(loggingEvent.ThreadName, LogIngestionLimits.MaxThreadLength),
    Context = new LogEntryContextPost
    {
      User = Truncate(loggingEvent.LookupProperty(LogHelpers.GlobalContextKeys.USER.ToString())?.ToString(),
      LogIngestionLimits.MaxUserLength),
      Ndc = Truncate(loggingEvent.LookupProperty("NDC")?.ToString(),
      LogIngestionLimits.MaxNdcLength)
    }
  };

  //截断代码严格遵守UTF-16 代理对原则
  //C# 字符串是UTF-16 编码,每个代码单元(char)占2字节,代表1 个"基本多语言平面字符"(BMP)
  //部分emoji和罕见汉字占2个代码单元(即 "surrogate pair"，高代理项 + 低代理项)。tip:当用 s[maxLength - 1] 做索引时，取到一半的话，无法解码。
  //使用char.IsHighSurrogate 判断单个代码单元是否为高代理项(0xD800~0xDBFF)，如果是，则截断前一位，避免切割半个代理对
  //如果没有超过限制，直接返回原字符串，避免不必要的内存分配
  internal static string? Truncate(string? value, int maxLength) =>
    value is not null && value.Length > maxLength
      ? value[..(char.IsHighSurrogate(value[maxLength - 1]) ? maxLength - 1 : maxLength)]
      : value;

  /// <summary>
  /// A null level maps to Debug; levels between the named thresholds fall to the next lower
  /// severity.
  /// </summary>
  internal static ClientLogLevel ToSeverity(Level level) => level switch
  {
    _ when level == null => ClientLogLevel.Debug,
    _ when level >= Level.Fatal => ClientLogLevel.Critical,
    _ when level >= Level.Error => ClientLogLevel.Error,
    _ when level >= Level.Warn => ClientLogLevel.Warning,
    _ when level >= Level.Info => ClientLogLevel.Info,
    _ => ClientLogLevel.Debug
  };

  #endregion Mapping
}
