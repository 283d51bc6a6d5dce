/*
 * Reports whether the caller is on the UI thread and posts or invokes work there.
 */
namespace Zalvimex.Common.Shared.Platform;

public interface IUiThread
{
    bool IsCurrent { get; }
    void Post(Action action);
    Task InvokeAsync(Action action);
    Task<T> InvokeAsync<T>(Func<T> function);
    T Invoke<T>(Func<T> function);  
}
