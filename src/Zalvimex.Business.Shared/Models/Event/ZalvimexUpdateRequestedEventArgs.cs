/*
 * Event data with no members, so raising the event is the whole signal.
 */
namespace Zalvimex.Business.Shared.Models.Event;

public class ZalvimexUpdateRequestedEventArgs : EventArgs
{
}
