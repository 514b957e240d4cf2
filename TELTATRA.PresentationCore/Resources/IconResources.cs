using System.Windows.Media;

namespace TELTATRA.PresentationCore.Resources
{
    /// <summary>
    /// The framework's icons, drawn as vector images.
    /// </summary>
    public static class IconResources
    {
        /// <summary>
        /// A bell: the icon of the alarm source workspaces.
        /// </summary>
        public static ImageSource AlarmSources { get; } = CreateIcon("M12,2 C8,2 6,5 6,9 L6,15 L4,18 L20,18 L18,15 L18,9 C18,5 16,2 12,2 Z M10,19 A2,2 0 0 0 14,19 Z");

        private static ImageSource CreateIcon(string geometry)
        {
            var image = new DrawingImage(new GeometryDrawing(new SolidColorBrush(Color.FromRgb(0x00, 0x8B, 0xD6)), null, Geometry.Parse(geometry)));
            image.Freeze();
            return image;
        }
    }
}
