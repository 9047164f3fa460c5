/*
 * Builds a one-page landscape certificate as PDF bytes with iText. It draws a double gold border
 * on the page canvas, adds a centred column of flowing text, and pins a QR code, signature block,
 * verification line and footer at fixed coordinates. The logo and signature images are fetched
 * over HTTP from the configured server base URL, and the QR code is rendered to PNG with QRCoder
 * before being placed. Each optional image sits in its own try block, so a failed download or
 * render leaves that element out and the rest of the certificate is still produced.
 */
using System;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Geom;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Kernel.Font;
using iText.Kernel.Colors;
using BribeRo.Models;
using QRCoder;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace BribeRo.Services
{
    public class PdfGenerator
    {
        /// <summary>
        /// Read once, when the generator is constructed, by creating a DataService and loading its
        /// settings; an existing instance does not see later settings changes.
        /// </summary>
        private readonly string _serverBaseUrl = new DataService().GetSettings().ServerBaseUrl;
        /// <summary>
        /// Shared by all instances; the five-second timeout limits how long each image fetch can
        /// hold up PDF generation.
        /// </summary>
        private static readonly System.Net.Http.HttpClient _httpClient = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private const string CompanyRegistrationNumber = "RC0000000";

        /// <summary>
        /// Builds the whole PDF in a MemoryStream and returns its bytes once the document is
        /// closed.
        /// </summary>
        public byte[] GenerateCertificatePdf(CertificateData certData)
        {
            using var stream = new MemoryStream();
            var writer = new PdfWriter(stream);
            var pdf = new PdfDocument(writer);
            // Rotating A4 swaps its sides, giving a landscape page of 842 by 595 points, which all
            // the fixed positions below assume.
            var pageSize = PageSize.A4.Rotate();
            var page = pdf.AddNewPage(pageSize);
            var document = new Document(pdf, pageSize);
            // Margins in points, in the order top, right, bottom, left; flowing paragraphs start
            // at or inside the inner border.
            document.SetMargins(40, 50, 40, 50);

            float pageWidth = pageSize.GetWidth();
            float pageHeight = pageSize.GetHeight();

            var goldBorder = new DeviceRgb(184, 134, 11);
            // Drawn straight on the page canvas, outside the layout flow: a 3-point outer frame
            // inset 30 points and a 1-point inner frame inset 40; on landscape A4 the outer frame
            // measures 782 by 535.
            var canvas = new PdfCanvas(page);
            canvas.SetStrokeColor(goldBorder);
            canvas.SetLineWidth(3);
            canvas.Rectangle(30, 30, pageWidth - 60, pageHeight - 60);
            canvas.Stroke();
            canvas.SetStrokeColor(goldBorder);
            canvas.SetLineWidth(1);
            canvas.Rectangle(40, 40, pageWidth - 80, pageHeight - 80);
            canvas.Stroke();

            // These are standard PDF fonts, so no font file is needed.
            var normalFont = PdfFontFactory.CreateFont(iText.IO.Font.Constants.StandardFonts.HELVETICA);
            var boldFont = PdfFontFactory.CreateFont(iText.IO.Font.Constants.StandardFonts.HELVETICA_BOLD);
            var italicFont = PdfFontFactory.CreateFont(iText.IO.Font.Constants.StandardFonts.HELVETICA_OBLIQUE);
            var serifFont = PdfFontFactory.CreateFont(iText.IO.Font.Constants.StandardFonts.TIMES_ROMAN);
            var boldItalicFont = PdfFontFactory.CreateFont(iText.IO.Font.Constants.StandardFonts.TIMES_BOLDITALIC);

            // Any failure fetching or decoding the logo is swallowed, and the title then becomes
            // the first element.
            try
            {
                var logoBytes = LoadImage("logo");
                if (logoBytes != null)
                {
                    var logoImage = new iText.Layout.Element.Image(
                        iText.IO.Image.ImageDataFactory.Create(logoBytes));
                    logoImage.SetWidth(60);
                    logoImage.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                    logoImage.SetMarginTop(0);
                    logoImage.SetMarginBottom(4);
                    document.Add(logoImage);
                }
            }
            catch { }

            // Paragraphs from here to the date line stack from the top down in the order they are
            // added, and their margins set the vertical spacing.
            var title = new iText.Layout.Element.Paragraph("BRIGHTLEAF SKILLS INSTITUTE")
                .SetFont(serifFont).SetFontSize(24)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(goldBorder)
                .SetMarginTop(0).SetMarginBottom(6);
            document.Add(title);

            var subtitle = new iText.Layout.Element.Paragraph("CERTIFICATE OF TYPING PROFICIENCY")
                .SetFont(boldFont).SetFontSize(22)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(new DeviceRgb(15, 52, 96))
                .SetMarginTop(6).SetMarginBottom(14);
            document.Add(subtitle);

            var certText = new iText.Layout.Element.Paragraph("This certifies that")
                .SetFont(normalFont).SetFontSize(13)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(ColorConstants.DARK_GRAY)
                .SetMarginTop(0).SetMarginBottom(0);
            document.Add(certText);

            var nameText = new iText.Layout.Element.Paragraph(certData.UserName)
                .SetFont(boldItalicFont).SetFontSize(32)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(new DeviceRgb(33, 147, 176))
                .SetMarginTop(6).SetMarginBottom(6);
            document.Add(nameText);

            var achievementText = new iText.Layout.Element.Paragraph(
                "has successfully completed the Brightleaf Skills Institute Typing Mastery Program")
                .SetFont(normalFont).SetFontSize(13)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(ColorConstants.DARK_GRAY)
                .SetMarginTop(0).SetMarginBottom(0);
            document.Add(achievementText);

            // F1 rounds to one decimal, so a Wpm of 62.37 prints as 62.4; the level total is the
            // literal 13.
            var statsText = new iText.Layout.Element.Paragraph(
                $"WPM: {certData.Wpm:F1}    |    Accuracy: {certData.Accuracy:F1}%    |    Levels: {certData.LevelsCompleted}/13")
                .SetFont(boldFont).SetFontSize(13)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(new DeviceRgb(15, 52, 96))
                .SetMarginTop(14).SetMarginBottom(12);
            document.Add(statsText);

            var separator = new iText.Layout.Element.Paragraph("————————————————————————————————")
                .SetFont(normalFont).SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(ColorConstants.GRAY)
                .SetMarginTop(0).SetMarginBottom(0);
            document.Add(separator);

            // DateIssued goes in through plain interpolation, with no explicit format.
            var dateText = new iText.Layout.Element.Paragraph(
                $"Certificate ID: {certData.CertificateId}    |    Issued: {certData.DateIssued}")
                .SetFont(normalFont).SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(ColorConstants.GRAY)
                .SetMarginTop(5).SetMarginBottom(10);
            document.Add(dateText);

            // The QR code and its label are pinned by coordinates measured from the bottom-left
            // corner. On landscape A4 that puts the code at x = 842 - 140 = 702 and 120 points up,
            // 80 points square, with its label box 20 points lower and 100 points wide.
            try
            {
                var qrImage = GenerateQrCode(certData.VerificationUrl);
                if (qrImage != null)
                {
                    var qrPdfImage = new iText.Layout.Element.Image(
                        iText.IO.Image.ImageDataFactory.Create(qrImage));
                    qrPdfImage.SetWidth(80);
                    qrPdfImage.SetHeight(80);
                    qrPdfImage.SetFixedPosition(pageWidth - 140, 120);
                    document.Add(qrPdfImage);

                    var qrLabel = new iText.Layout.Element.Paragraph("Scan to Verify")
                        .SetFont(normalFont).SetFontSize(8)
                        .SetTextAlignment(TextAlignment.CENTER)
                        .SetFontColor(ColorConstants.GRAY)
                        .SetFixedPosition(pageWidth - 140, 100, 100);
                    document.Add(qrLabel);
                }
            }
            catch { }

            // The signature image sits above the signature line at the left, at x 80; as with the
            // logo, a failed fetch just leaves it out.
            try
            {
                var signatureBytes = LoadImage("signature");
                if (signatureBytes != null)
                {
                    var sigImage = new iText.Layout.Element.Image(
                        iText.IO.Image.ImageDataFactory.Create(signatureBytes));
                    sigImage.SetWidth(120);
                    sigImage.SetHeight(45);
                    sigImage.SetFixedPosition(80, 120);
                    document.Add(sigImage);
                }
            }
            catch { }

            // The line and the director title share the signature's left edge and a 200-point box,
            // so their centred text lines up.
            var sigLine = new iText.Layout.Element.Paragraph("___________________________")
                .SetFont(normalFont).SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(ColorConstants.GRAY)
                .SetFixedPosition(80, 98, 200);
            document.Add(sigLine);

            var sigOwner = new iText.Layout.Element.Paragraph("Director, Brightleaf Skills Institute")
                .SetFont(normalFont).SetFontSize(9)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(ColorConstants.GRAY)
                .SetFixedPosition(80, 83, 200);
            document.Add(sigOwner);

            // Fixed-position elements do not move the flowing layout, so this line and the footer
            // are placed by absolute y values just above the inner border.
            var verifyLink = new iText.Layout.Element.Paragraph(
                $"Verify: {certData.VerificationUrl}")
                .SetFont(italicFont).SetFontSize(9)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(ColorConstants.GRAY)
                .SetFixedPosition(250, 65, 500);
            document.Add(verifyLink);

            var footer = new iText.Layout.Element.Paragraph(
                $"© 2026 Brightleaf Skills Institute. RC No: {CompanyRegistrationNumber}. All rights reserved.")
                .SetFont(normalFont).SetFontSize(8)
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontColor(ColorConstants.LIGHT_GRAY)
                .SetFixedPosition(200, 50, 600);
            document.Add(footer);

            // Closing finalises the PDF and flushes it into the stream. ToArray must come after
            // this, and it still works on a MemoryStream even if closing has closed it.
            document.Close();
            return stream.ToArray();
        }

        /// <summary>
        /// Renders the text as a QR code with level Q error correction and 20 pixels per module,
        /// then encodes it as PNG bytes. Any exception yields null, which the caller treats as
        /// having no QR code.
        /// </summary>
        private byte[]? GenerateQrCode(string text)
        {
            try
            {
                using var qrGenerator = new QRCodeGenerator();
                using var qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
                using var qrCode = new QRCode(qrCodeData);
                using var bitmap = qrCode.GetGraphic(20);

                using var ms = new MemoryStream();
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches {base}/{fileName}.png, so "logo" becomes the base URL plus "/logo.png", and
        /// waits synchronously on the shared client. A non-success status or any exception,
        /// including the timeout, returns null.
        /// </summary>
        private byte[]? LoadImage(string fileName)
        {
            try
            {
                var response = _httpClient.GetAsync($"{_serverBaseUrl}/{fileName}.png").Result;
                if (response.IsSuccessStatusCode)
                    return response.Content.ReadAsByteArrayAsync().Result;
            }
            catch { }
            return null;
        }
    }
}
