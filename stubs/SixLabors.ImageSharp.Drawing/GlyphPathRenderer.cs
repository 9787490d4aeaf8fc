// Stand-in for SixLabors.ImageSharp.Drawing written for this project:
// collects the glyph outlines laid out by SixLabors.Fonts into an SKPath.

using System.Numerics;
using SixLabors.Fonts;
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    internal sealed class GlyphPathRenderer : IGlyphRenderer
    {
        private readonly Matrix3x2 transform;

        public GlyphPathRenderer(SKPath path, Matrix3x2 transform)
        {
            this.Path = path;
            this.transform = transform;
        }

        public SKPath Path { get; }

        public void BeginText(in FontRectangle bounds)
        {
        }

        public void EndText()
        {
        }

        public bool BeginGlyph(in FontRectangle bounds, in GlyphRendererParameters parameters) => true;

        public void EndGlyph()
        {
        }

        public void BeginFigure()
        {
        }

        public void EndFigure() => this.Path.Close();

        public void MoveTo(Vector2 point) => this.Path.MoveTo(this.Map(point));

        public void LineTo(Vector2 point) => this.Path.LineTo(this.Map(point));

        public void QuadraticBezierTo(Vector2 secondControlPoint, Vector2 point)
            => this.Path.QuadTo(this.Map(secondControlPoint), this.Map(point));

        public void CubicBezierTo(Vector2 secondControlPoint, Vector2 thirdControlPoint, Vector2 point)
            => this.Path.CubicTo(this.Map(secondControlPoint), this.Map(thirdControlPoint), this.Map(point));

        public TextDecorations EnabledDecorations() => TextDecorations.None;

        public void SetDecoration(TextDecorations textDecorations, Vector2 start, Vector2 end, float thickness)
        {
        }

        private SKPoint Map(Vector2 point)
        {
            Vector2 p = Vector2.Transform(point, this.transform);
            return new SKPoint(p.X, p.Y);
        }
    }
}
