// Stand-in for the outside library Ghostscript.NET, which no package registry serves here.
// Written from the program's own calls only; it is not that library's code. Pages are rendered
// by the served package Docnet.Core (pdfium), not by Ghostscript; the Ghostscript library named
// in GhostscriptVersionInfo is not loaded.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace Ghostscript.NET
{
    public enum GhostscriptLicense
    {
        GPL,
        AFPL,
        Artifex
    }

    public class GhostscriptVersionInfo
    {
        public GhostscriptVersionInfo(Version version, string dllPath, string libPath, GhostscriptLicense licenseType)
        {
        }
    }
}

namespace Ghostscript.NET.Rasterizer
{
    public class GhostscriptRasterizer : IDisposable
    {
        private string path;

        public int PageCount { get; private set; }

        public void Open(string path, GhostscriptVersionInfo versionInfo, bool dllFromMemory)
        {
            this.path = path;
            using (IDocReader doc = DocLib.Instance.GetDocReader(path, new PageDimensions(1.0)))
            {
                PageCount = doc.GetPageCount();
            }
        }

        /// <summary>
        /// Renders a page (numbered from 1) with its annotations at the given resolution on a white
        /// background.
        /// pdfium scales both axes alike, so the horizontal resolution sets the scale.
        /// </summary>
        public Image GetPage(int xDpi, int yDpi, int pageNumber)
        {
            using (IDocReader doc = DocLib.Instance.GetDocReader(path, new PageDimensions(xDpi / 72.0)))
            using (IPageReader page = doc.GetPageReader(pageNumber - 1))
            {
                int width = page.GetPageWidth();
                int height = page.GetPageHeight();
                byte[] bgra = page.GetImage(RenderFlags.RenderAnnotations);

                // Pixels the page leaves unpainted come back transparent; lay them on white.
                for (int i = 0; i < bgra.Length; i += 4)
                {
                    int alpha = bgra[i + 3];
                    for (int c = 0; c < 3; c++)
                    {
                        bgra[i + c] = (byte)((bgra[i + c] * alpha + 255 * (255 - alpha)) / 255);
                    }
                    bgra[i + 3] = 255;
                }

                var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int row = 0; row < height; row++)
                {
                    Marshal.Copy(bgra, row * width * 4, data.Scan0 + row * data.Stride, width * 4);
                }
                bitmap.UnlockBits(data);
                bitmap.SetResolution(xDpi, yDpi);
                return bitmap;
            }
        }

        public void Close()
        {
            path = null;
            PageCount = 0;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
