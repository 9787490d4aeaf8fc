// Stand-in for the QrCodes package, written for this project.

namespace QrCodes.Renderers.Abstractions
{
    /// <summary>Options for <see cref="QrCodes.Renderers.ImageSharpRenderer"/>.</summary>
    public class RendererSettings
    {
        /// <summary>Pixels per module side; values below 1 are treated as 1.</summary>
        public int PixelsPerModule { get; set; } = 1;

        /// <summary>Add the 4-module white quiet zone around the code.</summary>
        public bool DrawQuietZones { get; set; }
    }
}
