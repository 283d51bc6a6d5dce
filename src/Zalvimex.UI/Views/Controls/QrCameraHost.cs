/*
 * Embeds a platform camera view. It asks the app's service container for an IQrCamera, which
 * creates the view and reports each decoded text as CodeScanned and later destroys the view.
 * Without a camera it falls back to the default native host.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Services;

namespace Zalvimex.Views.Controls
{
    /// <summary>
    /// Hôte pour la vue caméra native fournie par <see cref="IQrCamera"/>.
    /// </summary>
    public class QrCameraHost : NativeControlHost
    {
        /// <summary>
        /// Resolved again on every access. It is null when the application is not an App or no
        /// IQrCamera is registered.
        /// </summary>
        private IQrCamera? Camera => (Application.Current as App)?.Services.GetService<IQrCamera>();

        /// <summary>Levé dès qu'un QR est décodé.</summary>
        public event EventHandler<string>? CodeScanned;

        protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
        {
            var camera = Camera;
            if (camera != null)
                return camera.CreateView(parent, code => CodeScanned?.Invoke(this, code));
            return base.CreateNativeControlCore(parent);
        }

        protected override void DestroyNativeControlCore(IPlatformHandle control)
        {
            var camera = Camera;
            if (camera != null)
                camera.DestroyView(control);
            else
                base.DestroyNativeControlCore(control);
        }
    }
}
