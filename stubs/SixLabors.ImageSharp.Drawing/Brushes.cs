// Stand-in for SixLabors.ImageSharp.Drawing written for this project:
// only solid-colour brushes are supported.

namespace SixLabors.ImageSharp.Drawing.Processing
{
    /// <summary>Base class of brushes.</summary>
    public abstract class Brush
    {
    }

    /// <summary>A brush painting a single colour.</summary>
    public sealed class SolidBrush : Brush
    {
        /// <summary>Creates a brush painting <paramref name="color"/>.</summary>
        public SolidBrush(Color color) => this.Color = color;

        /// <summary>The colour painted by the brush.</summary>
        public Color Color { get; }
    }

    /// <summary>Brush factory methods.</summary>
    public static class Brushes
    {
        /// <summary>Creates a solid-colour brush.</summary>
        public static Brush Solid(Color color) => new SolidBrush(color);
    }
}
