// Stand-in for the BarcodeStandard package, written for this project.
// Only the enum members the project uses are defined.

namespace BarcodeStandard
{
    /// <summary>Barcode symbologies supported by this stand-in.</summary>
    public enum Type
    {
        Ean13,
        Code39,
        Code128,
    }

    /// <summary>Output image formats for <see cref="Barcode.GetImageData"/>.</summary>
    public enum SaveTypes
    {
        Png,
    }

    /// <summary>Horizontal position of the label text.</summary>
    public enum AlignmentPositions
    {
        Center,
    }

    /// <summary>EAN guard bar drawing mode (accepted and stored; drawing is the same).</summary>
    public enum GuardBarsMode
    {
        MaterGuardBars,
    }
}
