// Stand-in for iText 7 (no registry here serves it), written from what src/Services/PdfGenerator.cs calls.
// The PDF itself is written by PdfPig (UglyToad.PdfPig.Writer.PdfDocumentBuilder).
using System;

namespace iText.IO.Font.Constants
{
    /// <summary>Names of the standard 14 PDF fonts that the certificate uses.</summary>
    public static class StandardFonts
    {
        public const string HELVETICA = "Helvetica";
        public const string HELVETICA_BOLD = "Helvetica-Bold";
        public const string HELVETICA_OBLIQUE = "Helvetica-Oblique";
        public const string TIMES_ROMAN = "Times-Roman";
        public const string TIMES_BOLDITALIC = "Times-BoldItalic";
    }
}

namespace iText.IO.Image
{
    /// <summary>A PNG image and its size in pixels.</summary>
    public class ImageData
    {
        internal byte[] Bytes { get; }
        internal int Width { get; }
        internal int Height { get; }

        internal ImageData(byte[] bytes, int width, int height)
        {
            Bytes = bytes;
            Width = width;
            Height = height;
        }
    }

    public static class ImageDataFactory
    {
        private static readonly byte[] _pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Takes PNG bytes; the size comes from the IHDR chunk that follows the signature.</summary>
        public static ImageData Create(byte[] bytes)
        {
            // Only PNG is accepted here, unlike iText's ImageDataFactory, which also reads JPEG,
            // GIF, BMP and other formats.
            if (bytes == null || bytes.Length < 24 || !bytes.AsSpan(0, 8).SequenceEqual(_pngSignature))
            {
                throw new ArgumentException("Only PNG images are supported.", nameof(bytes));
            }

            int width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
            int height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            return new ImageData(bytes, width, height);
        }
    }
}
