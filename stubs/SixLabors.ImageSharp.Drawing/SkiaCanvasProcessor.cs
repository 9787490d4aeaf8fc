// Stand-in for SixLabors.ImageSharp.Drawing written for this project:
// an image processor that runs a SkiaSharp canvas action directly on the frame's pixels.

using System.Runtime.InteropServices;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing.Processors;
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    internal sealed class SkiaCanvasProcessor : IImageProcessor
    {
        public SkiaCanvasProcessor(Action<SKCanvas> draw) => this.Draw = draw;

        public Action<SKCanvas> Draw { get; }

        public IImageProcessor<TPixel> CreatePixelSpecificProcessor<TPixel>(Configuration configuration, Image<TPixel> source, Rectangle sourceRectangle)
            where TPixel : unmanaged, IPixel<TPixel>
            => new SkiaCanvasProcessor<TPixel>(this, configuration, source, sourceRectangle);
    }

    internal sealed class SkiaCanvasProcessor<TPixel> : ImageProcessor<TPixel>
        where TPixel : unmanaged, IPixel<TPixel>
    {
        private readonly SkiaCanvasProcessor definition;

        public SkiaCanvasProcessor(SkiaCanvasProcessor definition, Configuration configuration, Image<TPixel> source, Rectangle sourceRectangle)
            : base(configuration, source, sourceRectangle)
            => this.definition = definition;

        protected override void OnFrameApply(ImageFrame<TPixel> source)
        {
            Rectangle area = Rectangle.Intersect(this.SourceRectangle, new Rectangle(0, 0, source.Width, source.Height));
            if (area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            // Copy the area into an unpremultiplied RGBA bitmap, draw on it, copy it back.
            using var bitmap = new SKBitmap(new SKImageInfo(area.Width, area.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            int stride = bitmap.RowBytes / 4;
            Configuration configuration = this.Configuration;
            PixelOperations<TPixel> operations = PixelOperations<TPixel>.Instance;

            source.ProcessPixelRows(accessor =>
            {
                Span<Rgba32> pixels = MemoryMarshal.Cast<byte, Rgba32>(bitmap.GetPixelSpan());
                for (int y = 0; y < area.Height; y++)
                {
                    operations.ToRgba32(configuration, accessor.GetRowSpan(area.Y + y).Slice(area.X, area.Width), pixels.Slice(y * stride, area.Width));
                }
            });

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Translate(-area.X, -area.Y);
                this.definition.Draw(canvas);
                canvas.Flush();
            }

            source.ProcessPixelRows(accessor =>
            {
                Span<Rgba32> pixels = MemoryMarshal.Cast<byte, Rgba32>(bitmap.GetPixelSpan());
                for (int y = 0; y < area.Height; y++)
                {
                    operations.FromRgba32(configuration, pixels.Slice(y * stride, area.Width), accessor.GetRowSpan(area.Y + y).Slice(area.X, area.Width));
                }
            });
        }
    }
}
