/*
 * Rotates and flips a label image in place to suit the printer family found from a device path,
 * keeps a copy of its four-byte-per-pixel data, then hands it out as packed one-bit rows. SetImg
 * must run first, because GetBytes and GetMarginPrevIndex read the size, stride and buffer it
 * fills. GetBytes can be called again and again with a row offset to fetch the image in bands.
 * After Dispose drops the buffer, both readers fail their copy and return null or 0.
 */
using System;

using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Drawing.Processing;

namespace Vellevia.SharePrint.Services.UsbDev
{
    public class ImgConverter
    {
        /// <summary>
        /// Image size after the device-specific rotation, so for the quarter-turn families width
        /// and height are swapped relative to the input.
        /// </summary>
        Size _szBmp;
        /// <summary>
        /// Bytes per pixel row in _btData: four per pixel, with no padding.
        /// </summary>
        int _nStride;
        /// <summary>
        /// Row-major copy of the transformed pixels; null until SetImg matches a device, and again
        /// after Dispose.
        /// </summary>
        byte[] _btData;
        public Size ImageSize { get { return _szBmp; } }
        public ImgConverter()
        {

        }

        /// <summary>
        /// Tests the device type against each family in turn and acts only on the first match; a
        /// path that matches none leaves the image and the previous buffer as they were. Each
        /// branch mutates the caller's image in place, so the caller also sees the rotated result.
        /// </summary>
        public void SetImg(Image<Rgba32> img, string DevPath)
        {
            if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(DevPath)) || HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(DevPath)))
            {
                // Releases the previous buffer before the new one is allocated.
                Dispose();
                // A half turn followed by a vertical flip is a left-right mirror, so the size is
                // unchanged.
                img.Mutate(x => x.Rotate(180));
                img.Mutate(ctx => ctx.Flip(FlipMode.Vertical));
                _szBmp = img.Size();
                // Rgba32 stores four bytes per pixel, so a 384-pixel row takes 1536 bytes.
                _nStride = img.Width * 4;
                _btData = new byte[_nStride * img.Height];
                img.CopyPixelDataTo(_btData);
            }
            else if (HidUsbCtrlFunc.IsSP(HidUsbCtrlFunc.GetDevType(DevPath)))
            {
                Dispose();
                // A quarter turn plus a half turn is a three-quarter turn; with the vertical flip
                // this becomes a mirrored quarter turn, so a 400 by 240 image becomes 240 by 400.
                img.Mutate(x => x.Rotate(90f));
                img.Mutate(x => x.Rotate(180));
                img.Mutate(ctx => ctx.Flip(FlipMode.Vertical));
                _szBmp = img.Size();
                _nStride = img.Width * 4;
                _btData = new byte[_nStride * img.Height];
                img.CopyPixelDataTo(_btData);
            }
            else if (HidUsbCtrlFunc.IsTP(HidUsbCtrlFunc.GetDevType(DevPath)))
            {
                Dispose();
                // Same mirrored quarter turn as the SP branch, so width and height swap.
                img.Mutate(x => x.Rotate(90f));
                img.Mutate(x => x.Rotate(180));
                img.Mutate(ctx => ctx.Flip(FlipMode.Vertical));
                _szBmp = img.Size();
                _nStride = img.Width * 4;
                _btData = new byte[_nStride * img.Height];
                img.CopyPixelDataTo(_btData);
            }
            else if (UsbCtrlFunc.IsTP2000(HidUsbCtrlFunc.GetDevType(DevPath)))
            {
                Dispose();
                // Same left-right mirror as the first branch, so the size is kept.
                img.Mutate(x => x.Rotate(180));
                img.Mutate(ctx => ctx.Flip(FlipMode.Vertical));
                _szBmp = img.Size();
                _nStride = img.Width * 4;
                _btData = new byte[_nStride * img.Height];
                img.CopyPixelDataTo(_btData);
            }
            else if (UsbCtrlFunc.IsLP(HidUsbCtrlFunc.GetDevType(DevPath)))
            {
                Dispose();
                img.Mutate(x => x.Rotate(90f));
                img.Mutate(x => x.Rotate(180));
                img.Mutate(ctx => ctx.Flip(FlipMode.Vertical));
                _szBmp = img.Size();
                _nStride = img.Width * 4;
                _btData = new byte[_nStride * img.Height];
                img.CopyPixelDataTo(_btData);
            }
            else if (OEMUsbCtrlFunc.IsMP5056(OEMUsbCtrlFunc.GetDevType(DevPath)))
            {
                Dispose();
                img.Mutate(x => x.Rotate(90f));
                img.Mutate(x => x.Rotate(180));
                img.Mutate(ctx => ctx.Flip(FlipMode.Vertical));
                _szBmp = img.Size();
                _nStride = img.Width * 4;
                _btData = new byte[_nStride * img.Height];
                img.CopyPixelDataTo(_btData);
            }

        }
        /// <summary>
        /// Only drops the reference and forces a collection; _szBmp and _nStride keep their old
        /// values.
        /// </summary>
        public void Dispose()
        {
            if (_btData != null)
            {
                _btData = null;
            }
            GC.Collect();
        }
        /// <summary>
        /// Converts nCnt pixel rows, starting at row nIndex, into dots packed eight pixels per
        /// byte, where a set bit marks a pixel darker than threshold. Returns null when no rows
        /// remain or the copy from the buffer fails.
        /// </summary>
        public byte[] GetBytes(int threshold, int nIndex, int nCnt)
        {
            // Clamps the count to the rows left: with height 100, nIndex 90 and nCnt 24, only 10
            // rows are converted.
            nCnt = Math.Min(_szBmp.Height - nIndex, nCnt);

            if (nCnt <= 0)
            {
                return null;
            }

            // Bytes per output row, rounded up: a width of 100 gives 13 bytes, and the last byte
            // uses four bits.
            int bytesPerRow = (_szBmp.Width + 7) / 8;
            byte[] returnByte = new byte[bytesPerRow * nCnt];
            if ((returnByte == null) || returnByte.Length != bytesPerRow * nCnt)
            {
                return null;
            }

            byte[] bmpByte = new byte[nCnt * _nStride];

            try
            {
                // Throws, and so returns null, when _btData is null or nIndex is negative.
                Array.Copy(_btData, _nStride * nIndex, bmpByte, 0, bmpByte.Length);
            }
            catch
            {
                return null;
            }

            byte gray = 0;
            bool bIfFirst = true;
            for (int i = 0; i < nCnt; i++)
            {
                for (int j = 0; j < _szBmp.Width; j++)
                {
                    // Weights the R, G and B bytes (0, 1 and 2) of each Rgba32 pixel by 0.30, 0.59
                    // and 0.11; the weights sum to 1, so the result stays within 0 to 255, e.g.
                    // 200, 200, 200 gives 200.
                    gray = (byte)(bmpByte[i * _nStride + j * 4] * 0.30 + bmpByte[i * _nStride + j * 4 + 1] * 0.59 + bmpByte[i * _nStride + j * 4 + 2] * 0.11);
                    if (gray < threshold)
                    {
                        // Bits fill lowest first: pixel 0 sets 0x01 of byte 0, and pixel 9 sets
                        // 0x02 of byte 1.
                        returnByte[i * bytesPerRow + j / 8] |= (byte)(1 << (j % 8));

                        if (bIfFirst)
                        {
                            // Records the first and last rows holding a dot, counted from nIndex
                            // rather than from the image top, and overwritten on every call that
                            // finds a dot.
                            marginPrevIndex = i;
                            bIfFirst = false;

                        }
                        marginBackIndex = i;
                    }
                }
            }

            return returnByte;
        }

        int marginPrevIndex = 0;
        /// <summary>
        /// Returns the row just above the first row holding any pixel darker than 0xF0 (240), so a
        /// first dark row of 5 gives 4. Row 0, a blank image and a failed copy all give 0, so 0
        /// alone cannot tell them apart.
        /// </summary>
        public int GetMarginPrevIndex()
        {
            byte Gray_threshold = 0xf0;
            int nIndex = 0;
            int nCnt = _szBmp.Height;

            nCnt = Math.Min(_szBmp.Height - nIndex, nCnt);


            int bytesPerRow = (_szBmp.Width + 7) / 8;
            byte[] returnByte = new byte[bytesPerRow * nCnt];


            byte[] bmpByte = new byte[nCnt * _nStride];

            try
            {
                Array.Copy(_btData, _nStride * nIndex, bmpByte, 0, bmpByte.Length);
            }
            catch
            {
                return 0;
            }

            byte gray = 0;
            for (int i = 0; i < nCnt; i++)
            {
                for (int j = 0; j < _szBmp.Width; j++)
                {
                    // A pixel counts as content at the fixed near-white cut-off of 240, whatever
                    // threshold is later passed to GetBytes.
                    gray = (byte)(bmpByte[i * _nStride + j * 4] * 0.30 + bmpByte[i * _nStride + j * 4 + 1] * 0.59 + bmpByte[i * _nStride + j * 4 + 2] * 0.11);
                    if (gray < Gray_threshold)
                    {
                        returnByte[i * bytesPerRow + j / 8] |= (byte)(1 << (j % 8));
                        if (i > 0)
                        {
                            // Returns at the first dark pixel, so the scan reads only up to that
                            // row.
                            return i - 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }

                }
            }
            return 0;
        }

        int marginBackIndex = 0;

    }

}
