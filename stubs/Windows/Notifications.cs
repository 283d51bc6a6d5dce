// Stand-in for Windows toast notifications (Windows.UI.Notifications, Windows.Data.Xml.Dom) for the
// net10.0 build of Zalvimex.Platform.Windows. Each toast shown is printed on the standard output
// and appended as one JSON line {"Time", "Application", "Texts"} to $ZALVIMEX_TOASTS_FILE, or to
// toasts.jsonl in the user's data directory (~/.local/share/Zalvimex). The application is named by
// the DisplayName registered under Software\Classes\AppUserModelId\<id>, as Windows does.
using System.Text.Json;
using Microsoft.Win32;

namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        internal System.Xml.XmlDocument Content { get; } = new();

        public void LoadXml(string xml) => Content.LoadXml(xml);
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId) => new(applicationId);
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        internal XmlDocument Content { get; }
    }

    public sealed class ToastNotifier
    {
        private static readonly object Lock = new();
        private readonly string _applicationId;

        internal ToastNotifier(string applicationId)
        {
            _applicationId = applicationId;
        }

        public void Show(ToastNotification notification)
        {
            string[] texts = notification.Content.Content.SelectNodes("/toast/visual/binding/text")!
                .Cast<System.Xml.XmlNode>()
                .Select(text => text.InnerText)
                .ToArray();
            using RegistryKey? registration = Registry.CurrentUser.OpenSubKey($@"Software\Classes\AppUserModelId\{_applicationId}");
            string application = registration?.GetValue("DisplayName") as string ?? _applicationId;

            Console.WriteLine($"[toast] {application}: {string.Join(" | ", texts)}");
            string file = Environment.GetEnvironmentVariable("ZALVIMEX_TOASTS_FILE") is { Length: > 0 } path
                ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalvimex", "toasts.jsonl");
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
                File.AppendAllText(file, JsonSerializer.Serialize(new { Time = DateTimeOffset.Now, Application = application, Texts = texts }) + "\n");
            }
        }
    }
}
