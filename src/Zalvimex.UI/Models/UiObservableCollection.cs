/*
 * Observable collection whose every mutation is passed to UiPlatform.Invoke, with tolerance for
 * stale indexes.
 */
using System;
using System.Collections.ObjectModel;
using Zalvimex.Services;

namespace Zalvimex.Models;

public class UiObservableCollection<T> : ObservableCollection<T>
{
    protected override void InsertItem(int index, T item)
    {
        // Count is read inside the callback, so an index past the end appends: with three items,
        // index 5 inserts at 3.
        UiPlatform.Invoke(() => base.InsertItem(Math.Min(index, Count), item));
    }

    protected override void RemoveItem(int index)
    {
        UiPlatform.Invoke(() =>
        {
            // An out-of-range removal is silently skipped. SetItem and MoveItem have no such
            // guard.
            if (index < Count)
            {
                base.RemoveItem(index);
            }
        });
    }

    protected override void SetItem(int index, T item)
    {
        UiPlatform.Invoke(() => base.SetItem(index, item));
    }

    protected override void MoveItem(int oldIndex, int newIndex)
    {
        UiPlatform.Invoke(() => base.MoveItem(oldIndex, newIndex));
    }

    protected override void ClearItems()
    {
        UiPlatform.Invoke(base.ClearItems);
    }
}
