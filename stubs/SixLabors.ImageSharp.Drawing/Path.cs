// Stand-in for SixLabors.ImageSharp.Drawing written for this project:
// a minimal path model (straight line segments only).

namespace SixLabors.ImageSharp.Drawing
{
    /// <summary>A path made of one or more figures (polylines).</summary>
    public interface IPath
    {
        /// <summary>The figures of the path, each a list of points joined by straight lines.</summary>
        IReadOnlyList<IReadOnlyList<PointF>> Figures { get; }
    }

    /// <summary>Builds an <see cref="IPath"/> from line segments.</summary>
    public sealed class PathBuilder
    {
        private readonly List<List<PointF>> figures = new List<List<PointF>>();

        /// <summary>Adds a line; it continues the current figure when <paramref name="start"/> equals its last point.</summary>
        public PathBuilder AddLine(PointF start, PointF end)
        {
            List<PointF> current = this.figures.Count > 0 ? this.figures[^1] : null;
            if (current == null || current[^1] != start)
            {
                current = new List<PointF> { start };
                this.figures.Add(current);
            }

            current.Add(end);
            return this;
        }

        /// <summary>Creates the path from the lines added so far.</summary>
        public IPath Build() => new LinearPath(this.figures.Select(f => (IReadOnlyList<PointF>)f.ToArray()).ToArray());
    }

    internal sealed class LinearPath : IPath
    {
        public LinearPath(IReadOnlyList<IReadOnlyList<PointF>> figures) => this.Figures = figures;

        public IReadOnlyList<IReadOnlyList<PointF>> Figures { get; }
    }
}
