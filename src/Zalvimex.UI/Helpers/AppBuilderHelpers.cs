using Avalonia;

namespace Zalvimex.Helpers
{
    public static class AppBuilderHelpers
    {
        /// <summary>
        /// The application font is Inter, shipped with Avalonia.Fonts.Inter.
        /// </summary>
        public static AppBuilder WithApplicationFont(this AppBuilder builder)
        {
            return builder.WithInterFont();
        }
    }
}
