/*
 * Runs any executor function on the device's BackgroundWorker with uniform error handling.
 * ExecuteSupportBackgroundTaskAsync wraps the executor, its arguments and the task type in
 * BgWorkerSupportBackgroundWorkerDoWorkArgs and starts ExecuteSupportTask. ExecuteSupportTask
 * calls the executor and turns any exception into a result Error, and the shared handlers then
 * raise the completion event.
 */
using System.ComponentModel;
using Zalvimex.Modbus.FileSync;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Files;

namespace Zalvimex.Modbus.AtDevices;

public abstract partial class BaseAtDevice
{
    protected class BgWorkerSupportBackgroundWorkerDoWorkArgs<TArgs>
    {
        public required Func<BackgroundTaskType, TArgs, CompletedBackgroundTaskResult> Executor { get; set; }
        public required TArgs ExecutorArguments { get; set; }
        public BackgroundTaskType BackgroundTaskType { get; set; }
    }

    public void ExecuteSupportTask<TArgs>(object? sender, DoWorkEventArgs e)
    {
        var args = (BgWorkerSupportBackgroundWorkerDoWorkArgs<TArgs>)e.Argument!;
        var backgroundTaskType = args.BackgroundTaskType;
        var executor = args.Executor;
        var executorArguments = args.ExecutorArguments;

        try
        {
            // Whatever the executor returns becomes the task result, so its own Error or
            // SuccessMessage is passed through unchanged.
            e.Result = executor.Invoke(backgroundTaskType, executorArguments);
        }
        catch (Exception exc)
        {
            e.Result = new CompletedBackgroundTaskResult()
            {
                BackgroundTaskType = backgroundTaskType,
                Error = exc.Message
            };
        }
    }

    /// <summary>
    /// Returns once the worker has started. A busy worker makes it return with no event, and unlike
    /// other starts there is no boot-mode check here.
    /// </summary>
    public async Task ExecuteSupportBackgroundTaskAsync<TArgs>(BackgroundTaskType backgroundTaskType, bool handleDisconnect, Func<BackgroundTaskType, TArgs, CompletedBackgroundTaskResult> executor, TArgs executorArguments)
    {
        if (this.BackgroundWorker?.IsBusy == true)
        {
            return;
        }

        this.BackgroundWorker = new();
        this.BackgroundWorker.WorkerReportsProgress = true;
        this.BackgroundWorker.DoWork += ExecuteSupportTask<TArgs>;
        this.BackgroundWorker.RunWorkerCompleted += RunWorkerCompleted;
        this.BackgroundWorker.ProgressChanged += WorkerProgressChanged;


        this.NotifyBackgroundTaskStarted(backgroundTaskType, handleDisconnect);

        var bgWorkerArgs = new BgWorkerSupportBackgroundWorkerDoWorkArgs<TArgs>
        {
            BackgroundTaskType = backgroundTaskType,
            ExecutorArguments = executorArguments,
            Executor = executor
        };
        this.BackgroundWorker.RunWorkerAsync(bgWorkerArgs);

        // Not awaiting to start other operations
        await Task.CompletedTask;
    }
}
