/*
 * Creates blank 24-bit device-independent bitmaps through GDI. CreateDIBSection gets a header from
 * GenerateBitmapInfo and allocates the bitmap against a screen device context. It then selects the
 * bitmap into a temporary memory context, paints it white with FillRect, restores and deletes that
 * context, and releases the screen context. The structs mirror GDI layouts with one-byte packing
 * for marshaling, and NativeMethods holds the gdi32 and user32 imports.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Image
{
    public static class WindowsBitmapOperations
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CLASSREF
        {
            public int left;
            public int right;
            public int top;
            public int bottom;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BITMAPINFO
        {
            public BITMAPINFOHEADER bmiHeader;
            /// <summary>
            /// GenerateBitmapInfo leaves this null, since a 24-bit BI_RGB bitmap needs no color
            /// table.
            /// </summary>
            public int[] bmiColors;

        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BITMAPINFOHEADER
        {
            /// <summary>
            /// Byte size of this header: with one-byte packing, nine Int32 and two Int16 fields
            /// total 40, the value GenerateBitmapInfo writes.
            /// </summary>
            public Int32 biSize;
            public Int32 biWidth;
            /// <summary>
            /// A positive height makes GDI store the bitmap bottom-up, so the first row in memory
            /// is the bottom row.
            /// </summary>
            public Int32 biHeight;
            public Int16 biPlanes;
            public Int16 biBitCount;
            public Int32 biCompression;
            public Int32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public Int32 biClrUsed;
            public Int32 biClrImportant;
        }


        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [Obfuscation(Exclude = true)]
        public enum RasterOperations
        {
          SRCCOPY = 0x00CC0020, /* dest = source                   */
          SRCPAINT = 0x00EE0086, /* dest = source OR dest           */
          SRCAND = 0x008800C6, /* dest = source AND dest          */
          SRCINVERT = 0x00660046, /* dest = source XOR dest          */
          SRCERASE = 0x00440328, /* dest = source AND (NOT dest )   */
          NOTSRCCOPY = 0x00330008, /* dest = (NOT source)             */
          NOTSRCERASE = 0x001100A6, /* dest = (NOT src) AND (NOT dest) */
          MERGECOPY = 0x00C000CA, /* dest = (source AND pattern)     */
          MERGEPAINT = 0x00BB0226, /* dest = (NOT source) OR dest     */
          PATCOPY = 0x00F00021, /* dest = pattern                  */
          PATPAINT = 0x00FB0A09, /* dest = DPSnoo                   */
          PATINVERT = 0x005A0049, /* dest = pattern XOR dest         */
          DSTINVERT = 0x00550009, /* dest = (NOT dest)               */
          BLACKNESS = 0x00000042, /* dest = BLACK                    */
          WHITENESS = 0x00FF0062,  /* dest = WHITE                    */
        }

        /// <summary>
        /// Uncompressed pixel format, written into biCompression.
        /// </summary>
        public const int BI_RGB = 0;
        /// <summary>
        /// Stock-object index passed to GetStockObject to get the white brush.
        /// </summary>
        public const int WHITE_BRUSH = 0;

        #region NativeMethods

        internal static class NativeMethods
        {
            [DllImport("gdi32.dll")]
            public static extern IntPtr DeleteDC(IntPtr hDc);

            [DllImport("gdi32.dll")]
            public static extern IntPtr DeleteObject(IntPtr hDc);

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

            [DllImport("gdi32.dll")]
            public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateDIBSection(IntPtr hDC, ref BITMAPINFO pBitmapInfo, int un, IntPtr lplpVoid, IntPtr handle, int offset);

            [DllImport("gdi32.dll")]
            public static extern IntPtr GetStockObject(int fnObject);

            [DllImport("gdi32.dll")]
            public static extern IntPtr SetPixel(IntPtr hDC, int x, int y, int nColor);

            [DllImport("gdi32.dll")]
            public static extern Int32 GetPixel(IntPtr hDC, int x, int y);

            [DllImport("gdi32.dll")]
            public static extern int SetDIBits(IntPtr hDC, IntPtr hBmp, uint startScanLine, uint numScanLines, IntPtr lpBits, ref BITMAPINFO lpBitmapInfo, uint colorIndexType);

            [DllImport("gdi32.dll")]
            public static extern int BitBlt(IntPtr hDestDC, int xDest, int yDest, int width, int height, IntPtr hSourceDC, int xSrc, int yrc, Int32 dwRop);

            [DllImport("user32.dll")]
            public static extern IntPtr GetDC(IntPtr ptr);

            [DllImport("user32.dll")]
            public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

            [DllImport("user32.dll")]
            public static extern int FillRect(IntPtr hDC, [In] ref RECT lprc, IntPtr hbr);
        }
        #endregion

        /// <summary>
        /// Returns a handle to a white width-by-height 24-bit bitmap, or IntPtr.Zero if the screen
        /// context or the bitmap cannot be obtained. The caller owns the handle and frees it with
        /// DeleteObject.
        /// </summary>
        public static IntPtr CreateDIBSection(int width, int height)
        {
            // create a HDC for the entire screen for creating Ole32 Clipboard compatible
            // device independent (A)RGB bitmaps
            IntPtr hDCScreen = NativeMethods.GetDC(System.IntPtr.Zero);
            // Nothing has been allocated yet, so there is nothing to release.
            if (hDCScreen.Equals(IntPtr.Zero))
            {
                return IntPtr.Zero;
            }

            IntPtr ppvBits = IntPtr.Zero;
            BITMAPINFO bitmapInfo = GenerateBitmapInfo(width, height);

            IntPtr newDib = NativeMethods.CreateDIBSection(hDCScreen, ref bitmapInfo, 0, ppvBits, IntPtr.Zero, 0);
            if(!newDib.Equals(IntPtr.Zero))
            { 
                IntPtr hDestDc = NativeMethods.CreateCompatibleDC(hDCScreen);
                // The previous object is kept so it can be selected back, leaving the DIB
                // unselected when the context is deleted.
                IntPtr hOld = NativeMethods.SelectObject(hDestDc, newDib);

                // FillRect excludes the right and bottom edges, so right = width and bottom =
                // height cover the last column and row.
                RECT r = new RECT();
                r.left = r.top = 0;
                r.right = width;
                r.bottom = height;

                // Stock objects belong to the system, so this brush is never deleted.
                IntPtr stockWhiteBrush = NativeMethods.GetStockObject(WHITE_BRUSH);

                NativeMethods.FillRect(hDestDc, ref r, stockWhiteBrush);

                NativeMethods.SelectObject(hDestDc, hOld);

                NativeMethods.DeleteDC(hDestDc);
            }
                      
            // Runs on both branches, so the screen context is released whether or not the bitmap
            // was created.
            NativeMethods.ReleaseDC(IntPtr.Zero, hDCScreen);
            return newDib;
        }

        /// <summary>
        /// Fills in only the header: one plane, 24 bits per pixel, no compression and no palette
        /// entries.
        /// </summary>
        public static BITMAPINFO GenerateBitmapInfo(int width, int height)
        {
            BITMAPINFO bi = new BITMAPINFO();
            bi.bmiHeader = new BITMAPINFOHEADER();
            bi.bmiHeader.biSize = 40;
            bi.bmiHeader.biWidth = width;
            bi.bmiHeader.biHeight = height;
            bi.bmiHeader.biPlanes = 1;
            bi.bmiHeader.biBitCount = 24; ;
            bi.bmiHeader.biCompression = BI_RGB;
            // Zero is allowed for BI_RGB, and GDI derives the size from width, height and bit
            // count.
            bi.bmiHeader.biSizeImage = 0;
            bi.bmiHeader.biXPelsPerMeter = 3780;
            bi.bmiHeader.biYPelsPerMeter = 3780;
            bi.bmiHeader.biClrImportant = 0;
            bi.bmiHeader.biClrUsed = 0;
            return bi;
        }

    }
}
