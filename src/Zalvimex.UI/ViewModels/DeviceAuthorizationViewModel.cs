using System;
using CommunityToolkit.Mvvm.Input;
using Zalvimex.Services;

namespace Zalvimex.ViewModels;

/// <summary>
///     View model of the confirmation dialog raised for a scanned activation link. Shows the
///     user code and the host of the link, and an optional message when the session is
///     acting as another user.
/// </summary>
public partial class DeviceAuthorizationViewModel
{
    #region Private Vars

    private readonly Action<string> _openApprovalPage;

    #endregion

    #region Constructors

    /// <summary>
    ///     Initializes a new instance of the <see cref="DeviceAuthorizationViewModel" /> class.
    /// </summary>
    /// <param name="link">The recognized activation link, or <c>null</c> when the scanned code is not one.</param>
    /// <param name="actingAsMessage">
    ///     The discreet "you are about to log in instead of etc" message, or <c>null</c> when
    ///     the session is not acting as another user.
    /// </param>
    /// <param name="openApprovalPage">
    ///     Opens the approval page the link points to.
    /// </param>
    public DeviceAuthorizationViewModel(DeviceFlowLink link, string actingAsMessage, Action<string> openApprovalPage)
    {
        // A null link is accepted here and is what drives IsRecognized, IsNotRecognized and the
        // empty UserCode and Host values.
        Link = link;
        ActingAsMessage = actingAsMessage;
        _openApprovalPage = openApprovalPage;
    }

    #endregion

    #region Properties

    /// <summary>
    ///     Gets the recognized activation link, or <c>null</c> when the scanned code was not
    ///     one.
    /// </summary>
    public DeviceFlowLink Link { get; }

    /// <summary>
    ///     Gets a value indicating whether the scanned code was a recognized activation link.
    /// </summary>
    public bool IsRecognized => Link != null;

    /// <summary>
    ///     Gets a value indicating whether the scanned code was not a recognized activation
    ///     link.
    /// </summary>
    public bool IsNotRecognized => Link == null;

    /// <summary>
    ///     Gets the short code the page asks the user to enter.
    /// </summary>
    public string UserCode => Link?.UserCode ?? string.Empty;

    /// <summary>
    ///     Gets the address the link points to, shown so the user can tell a genuine
    ///     deployment apart from a look-alike one.
    /// </summary>
    public string Host => Link?.Host ?? string.Empty;

    /// <summary>
    ///     Gets the discreet "you are about to log in instead of etc" message, or
    ///     <c>null</c> when the session is not acting as another user.
    /// </summary>
    public string ActingAsMessage { get; }

    #endregion

    #region Events

    /// <summary>
    ///     Raised when the dialog is closed so its view can dismiss itself.
    /// </summary>
    public event EventHandler Closed;

    #endregion

    #region Commands

    /// <summary>
    ///     Closes the dialog and opens the approval page of the link. Does nothing for an
    ///     unrecognized code.
    /// </summary>
    [RelayCommand]
    public void Authorize()
    {
        // Authorize can be invoked for an unrecognized code as well, so this check is what keeps
        // it from closing the dialog or opening any page.
        if (Link == null)
        {
            return;
        }

        Close();

        // The dialog is closed before the page opens, so the user sees the browser and not a
        // dialog still waiting on top of it.
        _openApprovalPage(Link.Uri.AbsoluteUri);
    }

    /// <summary>
    ///     Cancels the dialog without signing anything in.
    /// </summary>
    [RelayCommand]
    public void Cancel()
    {
        Close();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Authorize and Cancel both close through this one event, so a view that listens to Closed
    /// dismisses itself either way.
    /// </summary>
    private void Close()
    {
        Closed?.Invoke(this, EventArgs.Empty);
    }

    #endregion
}
