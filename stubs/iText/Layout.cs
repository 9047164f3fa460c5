// Stand-in for iText 7 (no registry here serves it), written from what src/Services/PdfGenerator.cs calls.
// The PDF itself is written by PdfPig (UglyToad.PdfPig.Writer.PdfDocumentBuilder).
using System.Collections.Generic;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using iText.Layout.Properties;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        CENTER
    }

    public enum HorizontalAlignment
    {
        CENTER
    }
}

namespace iText.Layout.Element
{
    /// <summary>What paragraphs and images share: margins in the flow, or a fixed place out of it.</summary>
    public abstract class BlockElement<T> where T : BlockElement<T>
    {
        internal float MarginTop { get; private set; }
        internal float MarginBottom { get; private set; }
        internal bool HasFixedPosition { get; private protected set; }
        internal float FixedLeft { get; private protected set; }
        internal float FixedBottom { get; private protected set; }

        public T SetMarginTop(float value)
        {
            MarginTop = value;
            return (T)this;
        }

        public T SetMarginBottom(float value)
        {
            MarginBottom = value;
            return (T)this;
        }
    }

    public class Paragraph : BlockElement<Paragraph>
    {
        internal string Text { get; }
        internal PdfFont Font { get; private set; } = PdfFontFactory.CreateFont(iText.IO.Font.Constants.StandardFonts.HELVETICA);
        internal float FontSize { get; private set; } = 12;
        internal DeviceRgb FontColor { get; private set; } = new DeviceRgb(0, 0, 0);
        internal TextAlignment? Alignment { get; private set; }
        internal float? FixedWidth { get; private set; }

        public Paragraph(string text)
        {
            Text = text ?? "";
        }

        public Paragraph SetFont(PdfFont font)
        {
            Font = font;
            return this;
        }

        public Paragraph SetFontSize(float size)
        {
            FontSize = size;
            return this;
        }

        public Paragraph SetFontColor(DeviceRgb color)
        {
            FontColor = color;
            return this;
        }

        public Paragraph SetTextAlignment(TextAlignment alignment)
        {
            Alignment = alignment;
            return this;
        }

        /// <summary>Puts the paragraph's box at left/bottom, width wide, out of the flow.</summary>
        public Paragraph SetFixedPosition(float left, float bottom, float width)
        {
            HasFixedPosition = true;
            FixedLeft = left;
            FixedBottom = bottom;
            FixedWidth = width;
            return this;
        }
    }

    public class Image : BlockElement<Image>
    {
        internal ImageData Data { get; }
        internal float? Width { get; private set; }
        internal float? Height { get; private set; }
        internal HorizontalAlignment? Alignment { get; private set; }

        public Image(ImageData data)
        {
            Data = data;
        }

        public Image SetWidth(float width)
        {
            Width = width;
            return this;
        }

        public Image SetHeight(float height)
        {
            Height = height;
            return this;
        }

        public Image SetHorizontalAlignment(HorizontalAlignment alignment)
        {
            Alignment = alignment;
            return this;
        }

        public Image SetFixedPosition(float left, float bottom)
        {
            HasFixedPosition = true;
            FixedLeft = left;
            FixedBottom = bottom;
            return this;
        }
    }
}

namespace iText.Layout
{
    /// <summary>
    /// Lays paragraphs and images on the document's page from the top margin down, each one below the last;
    /// elements with a fixed position stand where they are put.
    /// </summary>
    public class Document
    {
        private const float LineSpacing = 1.2f;

        private readonly PdfDocument _pdf;
        private readonly PdfPage _page;
        private float _top = 36;
        private float _right = 36;
        private float _left = 36;
        private float _cursor;

        public Document(PdfDocument pdf, PageSize pageSize)
        {
            _pdf = pdf;
            // The document only ever has this one page, since nothing below adds another, so
            // content flowing past the bottom is drawn off the page, whereas iText's layout moves
            // it onto a new page.
            _page = pdf.LastPage ?? pdf.AddNewPage(pageSize);
            _cursor = _page.Size.GetHeight() - _top;
        }

        /// <summary>
        /// The bottom argument is ignored here, unlike iText, where the bottom margin limits the
        /// area that content flows into.
        /// </summary>
        public void SetMargins(float top, float right, float bottom, float left)
        {
            _top = top;
            _right = right;
            _left = left;
            _cursor = _page.Size.GetHeight() - _top;
        }

        public Document Add(Paragraph paragraph)
        {
            var font = _pdf.GetFont(paragraph.Font);
            float width = paragraph.FixedWidth ?? _page.Size.GetWidth() - _left - _right;
            var lines = WrapLines(paragraph, font, width);
            float lineHeight = paragraph.FontSize * LineSpacing;

            float left;
            float top;
            if (paragraph.HasFixedPosition)
            {
                left = paragraph.FixedLeft;
                top = paragraph.FixedBottom + lines.Count * lineHeight;
            }
            else
            {
                left = _left;
                top = _cursor - paragraph.MarginTop;
                _cursor = top - lines.Count * lineHeight - paragraph.MarginBottom;
            }

            var builder = _page.Builder;
            builder.SetTextAndFillColor(paragraph.FontColor.Red, paragraph.FontColor.Green, paragraph.FontColor.Blue);
            for (int i = 0; i < lines.Count; i++)
            {
                float baseline = top - (i + 1) * lineHeight + paragraph.FontSize * 0.3f;
                float x = left;
                if (paragraph.Alignment == TextAlignment.CENTER)
                {
                    x += (width - MeasureWidth(lines[i], paragraph.FontSize, font)) / 2;
                }
                builder.AddText(lines[i], paragraph.FontSize, new PdfPoint(x, baseline), font);
            }
            builder.ResetColor();
            return this;
        }

        public Document Add(Image image)
        {
            float width = image.Width ?? image.Data.Width;
            float height = image.Height ?? width * image.Data.Height / image.Data.Width;

            float x;
            float y;
            if (image.HasFixedPosition)
            {
                x = image.FixedLeft;
                y = image.FixedBottom;
            }
            else
            {
                x = _left;
                if (image.Alignment == HorizontalAlignment.CENTER)
                {
                    x += (_page.Size.GetWidth() - _left - _right - width) / 2;
                }
                y = _cursor - image.MarginTop - height;
                _cursor = y - image.MarginBottom;
            }

            _page.Builder.AddPng(image.Data.Bytes, new PdfRectangle(x, y, x + width, y + height));
            return this;
        }

        public void Close()
        {
            _pdf.Close();
        }

        private List<string> WrapLines(Paragraph paragraph, PdfDocumentBuilder.AddedFont font, float width)
        {
            var lines = new List<string>();
            string line = "";
            // Lines break only at single spaces, and a newline character stays inside a line,
            // whereas iText starts a new line at each newline. A word wider than the width gets a
            // line of its own.
            foreach (var word in paragraph.Text.Split(' '))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && MeasureWidth(candidate, paragraph.FontSize, font) > width)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                {
                    line = candidate;
                }
            }
            lines.Add(line);
            return lines;
        }

        private float MeasureWidth(string text, float fontSize, PdfDocumentBuilder.AddedFont font)
        {
            var letters = _page.Builder.MeasureText(text, fontSize, new PdfPoint(0, 0), font);
            return letters.Count == 0 ? 0 : (float)letters[letters.Count - 1].EndBaseLine.X;
        }
    }
}
