/*
 * Stores the link carried by the manager's compatibility-error event and opens it when the view
 * runs the link command; each event overwrites the stored link.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models.Event;
using static Zalvimex.Services.UiPlatform;

using System.Diagnostics.CodeAnalysis;

namespace Zalvimex.ViewModels
{
    public partial class CompatibilityErrorViewModel : ObservableObject
    {
        private string? MessageLink { get; set; }

        private readonly IZalvimexManager _zalvimexManager;

        public CompatibilityErrorViewModel(IZalvimexManager zalvimexManager)
        {
            _zalvimexManager = zalvimexManager;
            // The handler is never removed, so the manager keeps this view model alive as long as
            // it lives.
            _zalvimexManager.OnZalvimexCompatibilityError += OnCompatibilityError;
        }

        /// <summary>
        /// The toolkit drops the "On" prefix, so the view binds to LinkClickedCommand.
        /// </summary>
        [RelayCommand]
        [SuppressMessage("CodeQuality", "IDE0051:Supprimer les membres privés non utilisés", Justification = "Commande liée dans la vue")]
        private void OnLinkClicked()
        {
            // Before any event, or with a blank link, a click does nothing.
            if (!string.IsNullOrWhiteSpace(MessageLink))
            {
                UrlLauncher.Open(MessageLink);
            }
        }

        private void OnCompatibilityError(object? sender, ZalvimexCompatibilityCheckEventArgs e)
        {
            // A later event with a null link turns the command back into a no-op.
            MessageLink = e.MessageLink;
        }
    }
}
