// Stand-in for the vendor USB library (CS_UsbDll): the printer status and page registers, written
// for this project from the way its print controllers use them.
namespace CS_UsbDll
{
    /// <summary>
    /// Main status register: byte 0 of a status reply.
    /// </summary>
    public struct MSTA_REG_BITS
    {
        public byte BufSta;
        public byte ComExeSta;
        public byte LabRwErr;
        public byte LabEnd;
        public byte LabXhErr;
        public byte SysErr;
    }

    /// <summary>
    /// Function status register: byte 1 of a status reply.
    /// </summary>
    public struct FSTA_REG_BITS
    {
        public byte PrtSta;
        public byte sDevBusy;
        public byte CoverOpen;
        public byte LabEnd;
        public byte LabFixErr;
        public byte qCutErr;
    }

    /// <summary>
    /// Printer status, parsed from the 8-byte reply of a vendor request.
    /// </summary>
    public class PRINTER_FLAG
    {
        public MSTA_REG_BITS MSTA_REG;
        public FSTA_REG_BITS FSTA_REG;

        public void Refresh(byte[] answer)
        {
            byte m = answer[0], f = answer[1];
            MSTA_REG = new MSTA_REG_BITS
            {
                BufSta = Bit(m, 0), ComExeSta = Bit(m, 1), LabRwErr = Bit(m, 2),
                LabEnd = Bit(m, 3), LabXhErr = Bit(m, 4), SysErr = Bit(m, 5)
            };
            FSTA_REG = new FSTA_REG_BITS
            {
                PrtSta = Bit(f, 0), sDevBusy = Bit(f, 1), CoverOpen = Bit(f, 2),
                LabEnd = Bit(f, 3), LabFixErr = Bit(f, 4), qCutErr = Bit(f, 5)
            };
        }

        private static byte Bit(byte value, int bit) => (byte)((value >> bit) & 1);
    }

    /// <summary>
    /// Page register sent in bytes 2-3 of every data chunk.
    /// </summary>
    public class PAGE_REG_BITS
    {
        public byte PageSt;
        public byte PageEnd;
        public byte PrtEnd;
        public byte FirstCut;
        /// <summary>Cut mode, two bits.</summary>
        public byte Cut;
        /// <summary>Print density.</summary>
        public byte Nodu;

        public byte[] ToBtyeArray()
        {
            return new byte[]
            {
                (byte)((PageSt & 1) | (PageEnd & 1) << 1 | (PrtEnd & 1) << 2 | (FirstCut & 1) << 3 | (Cut & 3) << 4),
                Nodu
            };
        }
    }
}
