using System.Threading.Tasks;

namespace Zalvimex.Services
{
    /// <summary>
    /// Modal dialogs, sharing the single view window on mobile and the popup windows on desktop
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IWindowService _windowService;

        public DialogService(IWindowService windowService)
        {
            _windowService = windowService;
        }

        /// <summary>
        /// Runs on the UI thread and hands back the window service's task, so the caller awaits the
        /// user's choice.
        /// </summary>
        public Task<bool> ConfirmAsync(string message) => UiPlatform.Invoke(() => _windowService.ConfirmAsync(message));

        public Task InformAsync(string message) => UiPlatform.Invoke(() => _windowService.InformAsync(message));
    }
}
