/*
 * Contract for async dialogs: a confirmation returning a bool, and a notice.
 */
namespace Zalvimex.Services;

public interface IDialogService
{
    public Task<bool> ConfirmAsync(string message);
    public Task InformAsync(string message);
}
