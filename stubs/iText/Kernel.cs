// Stand-in for iText 7 (no registry here serves it), written from what src/Services/PdfGenerator.cs calls.
// The PDF itself is written by PdfPig (UglyToad.PdfPig.Writer.PdfDocumentBuilder).
using System;
using System.Collections.Generic;
using System.IO;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace iText.Kernel.Geom
{
    /// <summary>A page size in points.</summary>
    public class PageSize
    {
        public static readonly PageSize A4 = new PageSize(595, 842);

        private readonly float _width;
        private readonly float _height;

        private PageSize(float width, float height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>The same size turned on its side (landscape for A4).</summary>
        public PageSize Rotate() => new PageSize(_height, _width);

        public float GetWidth() => _width;

        public float GetHeight() => _height;
    }
}

namespace iText.Kernel.Colors
{
    public class DeviceRgb
    {
        internal byte Red { get; }
        internal byte Green { get; }
        internal byte Blue { get; }

        public DeviceRgb(int red, int green, int blue)
        {
            Red = (byte)Math.Clamp(red, 0, 255);
            Green = (byte)Math.Clamp(green, 0, 255);
            Blue = (byte)Math.Clamp(blue, 0, 255);
        }
    }

    public static class ColorConstants
    {
        public static readonly DeviceRgb DARK_GRAY = new DeviceRgb(64, 64, 64);
        public static readonly DeviceRgb GRAY = new DeviceRgb(128, 128, 128);
        public static readonly DeviceRgb LIGHT_GRAY = new DeviceRgb(192, 192, 192);
    }
}

namespace iText.Kernel.Font
{
    /// <summary>One of the standard 14 PDF fonts.</summary>
    public class PdfFont
    {
        internal Standard14Font Standard14 { get; }

        internal PdfFont(Standard14Font standard14)
        {
            Standard14 = standard14;
        }
    }

    public static class PdfFontFactory
    {
        /// <summary>Takes a standard font name such as "Times-BoldItalic".</summary>
        public static PdfFont CreateFont(string fontName)
        {
            // Only standard 14 names are taken: the hyphen is dropped to match PdfPig's
            // Standard14Font names, and any other name makes Enum.Parse throw, whereas iText's
            // CreateFont also accepts a path to a font file.
            return new PdfFont(Enum.Parse<Standard14Font>(fontName.Replace("-", "")));
        }
    }
}

namespace iText.Kernel.Pdf
{
    /// <summary>Where the finished PDF goes when the document is closed.</summary>
    public class PdfWriter
    {
        internal Stream Stream { get; }

        public PdfWriter(Stream stream)
        {
            Stream = stream;
        }
    }

    public class PdfPage
    {
        internal PdfPageBuilder Builder { get; }
        internal PageSize Size { get; }

        internal PdfPage(PdfPageBuilder builder, PageSize size)
        {
            Builder = builder;
            Size = size;
        }
    }

    public class PdfDocument
    {
        private readonly PdfWriter _writer;
        private readonly PdfDocumentBuilder _builder = new PdfDocumentBuilder();
        private readonly Dictionary<Standard14Font, PdfDocumentBuilder.AddedFont> _fonts = new Dictionary<Standard14Font, PdfDocumentBuilder.AddedFont>();

        internal PdfPage LastPage { get; private set; }

        public PdfDocument(PdfWriter writer)
        {
            _writer = writer;
        }

        public PdfPage AddNewPage(PageSize pageSize)
        {
            LastPage = new PdfPage(_builder.AddPage(pageSize.GetWidth(), pageSize.GetHeight()), pageSize);
            return LastPage;
        }

        internal PdfDocumentBuilder.AddedFont GetFont(PdfFont font)
        {
            if (!_fonts.TryGetValue(font.Standard14, out var added))
            {
                added = _builder.AddStandard14Font(font.Standard14);
                _fonts[font.Standard14] = added;
            }
            return added;
        }

        internal void Close()
        {
            // The whole PDF is built and written at once, then flushed, but the stream is left
            // open, whereas iText by default also closes the writer's stream when the document
            // closes.
            var bytes = _builder.Build();
            _writer.Stream.Write(bytes, 0, bytes.Length);
            _writer.Stream.Flush();
        }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    /// <summary>Draws straight onto a page: rectangles stroked in the colour and line width set.</summary>
    public class PdfCanvas
    {
        private readonly PdfPageBuilder _page;
        private readonly List<PdfRectangle> _path = new List<PdfRectangle>();
        private DeviceRgb _strokeColor = new DeviceRgb(0, 0, 0);
        private double _lineWidth = 1;

        public PdfCanvas(iText.Kernel.Pdf.PdfPage page)
        {
            _page = page.Builder;
        }

        public PdfCanvas SetStrokeColor(DeviceRgb color)
        {
            _strokeColor = color;
            return this;
        }

        public PdfCanvas SetLineWidth(float width)
        {
            _lineWidth = width;
            return this;
        }

        public PdfCanvas Rectangle(double x, double y, double width, double height)
        {
            _path.Add(new PdfRectangle(x, y, x + width, y + height));
            return this;
        }

        public PdfCanvas Stroke()
        {
            _page.SetStrokeColor(_strokeColor.Red, _strokeColor.Green, _strokeColor.Blue);
            foreach (var rectangle in _path)
            {
                _page.DrawRectangle(rectangle.BottomLeft, rectangle.Width, rectangle.Height, _lineWidth);
            }
            _path.Clear();
            _page.ResetColor();
            return this;
        }
    }
}
