using System;
using System.Windows;

namespace TELTATRA.PresentationCore.Resources
{
    /// <summary>
    /// The framework's theme: the resource dictionary Win911Theme.xaml (the styles, sizes and
    /// icons that the screens name) and its alert styles.
    /// </summary>
    public static class Win911ThemeManager
    {
        private static readonly Uri ThemeUri = new Uri("pack://application:,,,/TELTATRA.PresentationCore;component/Resources/Win911Theme.xaml", UriKind.Absolute);

        private static ResourceDictionary _theme;

        /// <summary>
        /// The theme's resources.
        /// </summary>
        public static ResourceDictionary Theme => _theme ?? (_theme = new ResourceDictionary { Source = ThemeUri });

        public static Style AlertSuccessStyle => (Style)Theme["AlertSuccessStyle"];

        public static Style AlertErrorStyle => (Style)Theme["AlertErrorStyle"];

        /// <summary>
        /// Merges the theme into the application's resources once, so that the screens' resource
        /// keys resolve in every window of the application.
        /// </summary>
        public static void Apply()
        {
            var resources = Application.Current?.Resources;
            if (resources != null && !resources.MergedDictionaries.Contains(Theme))
            {
                resources.MergedDictionaries.Add(Theme);
            }
        }
    }
}
