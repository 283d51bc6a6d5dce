/*
 * Adapts the IUiThread abstraction to Avalonia's UI dispatcher, so shared code can check, queue
 * onto or wait for the UI thread without referencing Avalonia.
 */
using Avalonia.Threading;
using Zalvimex.Common.Shared.Platform;
using System;
using System.Threading.Tasks;

namespace Zalvimex.Services
{
    /// <summary>
    /// Marshals onto the Avalonia UI thread
    /// </summary>
    public class AvaloniaUiThread : IUiThread
    {
        public bool IsCurrent => Dispatcher.UIThread.CheckAccess();

        /// <summary>
        /// Queues the action and returns at once, without waiting for it to run.
        /// </summary>
        public void Post(Action action) => Dispatcher.UIThread.Post(action);

        /// <summary>
        /// GetTask turns the dispatcher operation into a Task that completes once the action has
        /// run.
        /// </summary>
        public Task InvokeAsync(Action action) => Dispatcher.UIThread.InvokeAsync(action).GetTask();

        public Task<T> InvokeAsync<T>(Func<T> function) => Dispatcher.UIThread.InvokeAsync(function).GetTask();

        public T Invoke<T>(Func<T> function) => Dispatcher.UIThread.Invoke(function);
    }
}
