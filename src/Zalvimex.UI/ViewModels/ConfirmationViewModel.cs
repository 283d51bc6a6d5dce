/*
 * Holds one yes/no answer for a confirmation or information prompt. Confirm and Cancel both go
 * through Answer, which settles Result once and then raises Closed, unless a confirmation was
 * asked to keep the view open. In that case the owner calls Close when it is done.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;

namespace Zalvimex.ViewModels
{
    public partial class ConfirmationViewModel : ObservableObject
    {
        private readonly bool _keepOpenOnConfirm;
        /// <summary>
        /// Continuations run asynchronously, so code awaiting Result does not run inline inside the
        /// command that set it.
        /// </summary>
        private readonly TaskCompletionSource<bool> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public ConfirmationViewModel(string message, bool keepOpenOnConfirm = false, bool isInformation = false)
        {
            Message = message;
            _keepOpenOnConfirm = keepOpenOnConfirm;
            IsInformation = isInformation;
        }

        public string Message { get; }

        public bool IsInformation { get; }

        [ObservableProperty]
        private bool canAnswer = true;


        public Task<bool> Result => _result.Task;

        public event EventHandler? Closed;

        [RelayCommand]
        public void Confirm()
        {
            Answer(true);
        }

        [RelayCommand]
        public void Cancel()
        {
            Answer(false);
        }

        public void Close()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private void Answer(bool confirmed)
        {
            // Only the first answer counts. Later calls return without changing CanAnswer or
            // raising Closed.
            if (!_result.TrySetResult(confirmed))
            {
                return;
            }

            CanAnswer = false;
            if (confirmed && _keepOpenOnConfirm) return;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
