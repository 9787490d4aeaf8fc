// Stand-in for SixLabors.ImageSharp.Drawing written for this project:
// fill, line, path and text drawing, rasterised by SkiaSharp onto the image's pixels.

using System.Numerics;
using SixLabors.Fonts;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    /// <summary>Drawing extension methods for <see cref="IImageProcessingContext"/>.</summary>
    public static class DrawingExtensions
    {
        /// <summary>Paints <paramref name="color"/> over the whole image (blending with what is there).</summary>
        public static IImageProcessingContext Fill(this IImageProcessingContext source, Color color)
            => OnCanvas(source, canvas => canvas.DrawColor(ToSkColor(color), SKBlendMode.SrcOver));

        /// <summary>Replaces every pixel of the image, alpha included, with <paramref name="color"/>.</summary>
        public static IImageProcessingContext Clear(this IImageProcessingContext source, Color color)
            => OnCanvas(source, canvas => canvas.DrawColor(ToSkColor(color), SKBlendMode.Src));

        /// <summary>Draws text laid out by SixLabors.Fonts with its origin at <paramref name="location"/>.</summary>
        public static IImageProcessingContext DrawText(this IImageProcessingContext source, string text, Font font, Color color, PointF location)
            => source.DrawText(DefaultOptions(source), text, font, color, location);

        /// <summary>Draws text; <see cref="DrawingOptions.Transform"/> is applied to the glyph outlines.</summary>
        public static IImageProcessingContext DrawText(this IImageProcessingContext source, DrawingOptions options, string text, Font font, Color color, PointF location)
            => OnCanvas(source, canvas =>
            {
                using var path = new SKPath();
                TextRenderer.RenderTextTo(new GlyphPathRenderer(path, options.Transform), text ?? string.Empty, new TextOptions(font) { Origin = location });
                using SKPaint paint = CreatePaint(options, color, SKPaintStyle.Fill, 0);
                canvas.DrawPath(path, paint);
            });

        /// <summary>Draws a polyline through <paramref name="points"/>.</summary>
        public static IImageProcessingContext DrawLine(this IImageProcessingContext source, Color color, float thickness, params PointF[] points)
            => source.DrawLine(DefaultOptions(source), Brushes.Solid(color), thickness, points);

        /// <summary>Draws a polyline through <paramref name="points"/>.</summary>
        public static IImageProcessingContext DrawLine(this IImageProcessingContext source, DrawingOptions options, Brush brush, float thickness, params PointF[] points)
            => source.Draw(options, brush, thickness, new LinearPath(new IReadOnlyList<PointF>[] { points }));

        /// <summary>Strokes the outline of <paramref name="path"/>; figures whose last point equals their first are closed.</summary>
        public static IImageProcessingContext Draw(this IImageProcessingContext source, DrawingOptions options, Brush brush, float thickness, IPath path)
            => OnCanvas(source, canvas =>
            {
                using var skPath = new SKPath();
                foreach (IReadOnlyList<PointF> figure in path.Figures)
                {
                    if (figure.Count == 0)
                    {
                        continue;
                    }

                    skPath.MoveTo(Map(figure[0], options.Transform));
                    for (int i = 1; i < figure.Count; i++)
                    {
                        skPath.LineTo(Map(figure[i], options.Transform));
                    }

                    if (figure.Count > 2 && figure[^1] == figure[0])
                    {
                        skPath.Close();
                    }
                }

                using SKPaint paint = CreatePaint(options, BrushColor(brush), SKPaintStyle.Stroke, thickness);
                canvas.DrawPath(skPath, paint);
            });

        // The one place where drawing reaches the image: runs the canvas action on each frame's pixels.
        private static IImageProcessingContext OnCanvas(IImageProcessingContext source, Action<SKCanvas> draw)
            => source.ApplyProcessor(new SkiaCanvasProcessor(draw));

        private static DrawingOptions DefaultOptions(IImageProcessingContext source)
            => new DrawingOptions { GraphicsOptions = source.GetGraphicsOptions() };

        private static SKPaint CreatePaint(DrawingOptions options, Color color, SKPaintStyle style, float thickness)
            => new SKPaint
            {
                Color = ToSkColor(color),
                IsAntialias = options.GraphicsOptions?.Antialias ?? true,
                Style = style,
                StrokeWidth = thickness,
                StrokeCap = SKStrokeCap.Butt,
                StrokeJoin = SKStrokeJoin.Miter,
            };

        private static Color BrushColor(Brush brush)
            => brush is SolidBrush solid ? solid.Color : throw new NotSupportedException("Only solid brushes are supported.");

        private static SKColor ToSkColor(Color color)
        {
            Rgba32 c = color.ToPixel<Rgba32>();
            return new SKColor(c.R, c.G, c.B, c.A);
        }

        private static SKPoint Map(PointF point, Matrix3x2 transform)
        {
            Vector2 p = Vector2.Transform(point, transform);
            return new SKPoint(p.X, p.Y);
        }
    }
}
