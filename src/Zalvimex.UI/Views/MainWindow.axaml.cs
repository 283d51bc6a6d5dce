/*
 * Restores the saved window size on construction and saves it on every close; with HideOnClose
 * set, a user close hides the window instead.
 */
using System;
using Avalonia.Controls;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Views.Controls;

namespace Zalvimex.Views
{
    public partial class MainWindow : ChromeWindow
    {

        #region User code

        public MainWindow()
        {
            InitializeComponent();
            // A zero or negative dimension means no saved size, so the layout defaults stay;
            // smaller saved values are raised to the minimum, e.g. 300 with MinWidth 400 gives
            // 400.
            var (width, height) = LocalPreferences.Current.MainWindowSize;
            if (width > 0 && height > 0)
            {
                Width = Math.Max(width, MinWidth);
                Height = Math.Max(height, MinHeight);
            }
        }

        private void SaveSize()
        {
            // Only a normal-state size is saved, so maximized or minimized bounds don't overwrite
            // it.
            if (WindowState == WindowState.Normal && Width >= MinWidth && Height >= MinHeight)
            {
                LocalPreferences.Current.MainWindowSize = (Width, Height);
            }
        }

        public bool HideOnClose { get; set; } = false;

        protected override void OnCloseButtonClicked()
        {
            SaveSize();
            if (HideOnClose)
            {
                Hide();
            }
            else
            {
                Close();
            }
        }

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            SaveSize();
            // Programmatic and shutdown closes are not cancelled, so the window still closes then.
            if (HideOnClose && !e.IsProgrammatic
                && e.CloseReason != WindowCloseReason.OSShutdown
                && e.CloseReason != WindowCloseReason.ApplicationShutdown)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }

        #endregion
    }
}
