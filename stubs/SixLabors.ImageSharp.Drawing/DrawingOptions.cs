// Stand-in for SixLabors.ImageSharp.Drawing written for this project.

using System.Numerics;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    /// <summary>Options for drawing shapes and text.</summary>
    public class DrawingOptions
    {
        /// <summary>Graphics options; only <see cref="GraphicsOptions.Antialias"/> is honoured.</summary>
        public GraphicsOptions GraphicsOptions { get; set; } = new GraphicsOptions();

        /// <summary>Transform applied to shapes and glyph outlines before they are drawn.</summary>
        public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;
    }
}
