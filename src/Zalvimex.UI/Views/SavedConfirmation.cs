using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;

namespace Zalvimex.Views;

/// <summary>
/// Pure UI confirmation, no business calls: shows an element at full opacity, then fades it
/// 1 → 0 over 250 ms after a delay of 2.5 s, visual only.
/// </summary>
internal static class SavedConfirmation
{
    private static readonly TimeSpan FadeDuration = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan DisplayDuration = TimeSpan.FromSeconds(2.5);

    // Pending token per target so a rapid second call restarts the flash instead of stacking.
    private static readonly ConditionalWeakTable<Control, CancellationTokenSource> Pending = new();

    /// <summary>
    /// Fire-and-forget; callers cannot await completion.
    /// </summary>
    public static async void Show(Control target)
    {
        // Add the fade the first time this Control is used; later calls reuse the same
        // Transitions. This lets callers pass any Control without pre-declaring it in XAML.
        if (target.Transitions is null)
        {
            target.Transitions = new Transitions
            {
                new DoubleTransition { Property = Visual.OpacityProperty, Duration = FadeDuration }
            };
        }

        if (Pending.TryGetValue(target, out var previous))
        {
            // Cancelling the older call's token makes its pending delay throw, so it returns
            // without hiding the element that this newer call has just shown.
            previous.Cancel();
        }

        var cts = new CancellationTokenSource();
        // The entry is replaced, so only the newest token is kept, and the weak table drops it
        // once the Control is collected.
        Pending.AddOrUpdate(target, cts);

        // Snap to fully visible, then fade back out after the display window.
        target.Opacity = 1;
        try
        {
            await Task.Delay(DisplayDuration, cts.Token);
        }
        catch (TaskCanceledException)
        {
            return; // a newer Show() took over
        }

        // Because the Transitions above hold an opacity transition, this fades 1 → 0 over 250 ms
        // rather than hiding at once.
        target.Opacity = 0;
    }
}
