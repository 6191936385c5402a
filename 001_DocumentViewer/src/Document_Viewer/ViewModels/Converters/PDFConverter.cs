using System;
using LicenseApi;
using PdfDocument = Aspose.Pdf.Document;

namespace Document_Viewer.ViewModels.Converters
{
    /// <summary>
    /// Watermarks for PDF documents and page images: the tool name stamped on each page or image.
    /// The Full edition gets none: the PDF callers check the edition themselves, and
    /// AddImageWatermark checks it for its callers.
    /// </summary>
    public static class PDFConverter
    {
        public static void AddPdfWatermark(PdfDocument pdf, ToolVersion toolVersion, string watermarkText, LogGenerator logger)
        {
            foreach (Aspose.Pdf.Page page in pdf.Pages)
                page.AddStamp(new Aspose.Pdf.TextStamp(watermarkText));

            logger.WriteLog($"Watermark added to {pdf.Pages.Count} PDF page(s).");
        }

        /// <summary>
        /// Draws the text across the middle of the image and saves it in place, in its own format.
        /// </summary>
        public static void AddImageWatermark(string imagePath, ToolVersion toolVersion, string watermarkText)
        {
            if (toolVersion == ToolVersion.Full)
                return;

            using (Aspose.Imaging.Image image = Aspose.Imaging.Image.Load(imagePath))
            {
                float fontSize = Math.Max(12, image.Width / 20f);
                new Aspose.Imaging.Graphics(image).DrawString(
                    watermarkText,
                    new Aspose.Imaging.Font("Arial", fontSize),
                    new Aspose.Imaging.Brushes.SolidBrush(Aspose.Imaging.Color.Gray),
                    new Aspose.Imaging.PointF(fontSize, image.Height / 2f));
                image.Save();
            }
        }
    }
}
