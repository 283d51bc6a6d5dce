namespace Zalvimex.Business.Shared.Models
{
    public interface IDevice
    {
        IBackgroundTask BackgroundTask { get; }

        bool IsBackgroundTaskRunning();

        /// <summary>
        /// Eject reports success as a bool rather than throwing.
        /// </summary>
        bool Eject();
    }
}
