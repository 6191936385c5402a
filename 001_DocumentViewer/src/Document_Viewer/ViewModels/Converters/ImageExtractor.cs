using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aspose.Imaging.FileFormats.Tiff.Enums;
using Aspose.Imaging.ImageOptions;
using LicenseApi;
using PdfDocument = Aspose.Pdf.Document;

namespace Document_Viewer.ViewModels.Converters
{
    /// <summary>
    /// The image extractor tool (index 58): saves the images embedded in an XPS or OXPS package in
    /// the chosen image format, or writes the pages' text for TXT.
    /// </summary>
    public static class ImageExtractor
    {
        /// <summary>
        /// Image parts an XPS package may hold that the image library can read.
        /// </summary>
        private static readonly HashSet<string> ImagePartExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".gif"
        };

        /// <summary>
        /// Images go to a subfolder named after the file, as "name_1.ext", "name_2.ext" and so on;
        /// the text goes to "name.txt" in the output folder. Outside the Full edition each image
        /// is watermarked. XPS packages carry no password, so the password is not used.
        /// </summary>
        public static void Convert(string filePath, List<string> formats, string outputFolder, ToolVersion toolVersion, LogGenerator logger, string password)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            Directory.CreateDirectory(outputFolder);

            foreach (string format in formats)
            {
                string ext = format.ToLowerInvariant();
                if (ext == "txt")
                    ExtractText(filePath, outputFolder, fileName, logger);
                else
                    ExtractImages(filePath, outputFolder, fileName, ext, toolVersion, logger);
            }
        }

        private static void ExtractText(string filePath, string outputFolder, string fileName, LogGenerator logger)
        {
            using (var pdf = new PdfDocument(filePath, new Aspose.Pdf.XpsLoadOptions()))
            {
                var absorber = new Aspose.Pdf.Text.TextAbsorber();
                pdf.Pages.Accept(absorber);

                string outputPath = XPSConverter.GetUniqueOutputPath(outputFolder, fileName, "txt");
                File.WriteAllText(outputPath, absorber.Text);
                logger.WriteLog("Text extracted: " + outputPath);
            }
        }

        private static void ExtractImages(string filePath, string outputFolder, string fileName, string ext, ToolVersion toolVersion, LogGenerator logger)
        {
            ImageOptionsBase options = CreateImageOptions(ext);

            using (ZipArchive package = ZipFile.OpenRead(filePath))
            {
                List<ZipArchiveEntry> imageParts = package.Entries
                    .Where(e => ImagePartExtensions.Contains(Path.GetExtension(e.FullName)))
                    .ToList();

                if (imageParts.Count == 0)
                    throw new InvalidOperationException("No images found in " + filePath);

                string imageFolder = Path.Combine(outputFolder, fileName);
                Directory.CreateDirectory(imageFolder);

                for (int index = 0; index < imageParts.Count; index++)
                {
                    string outputPath = XPSConverter.GetUniqueOutputPath(imageFolder, $"{fileName}_{index + 1}", ext);

                    using (var part = new MemoryStream())
                    {
                        using (Stream source = imageParts[index].Open())
                            source.CopyTo(part);
                        part.Position = 0;

                        using (Aspose.Imaging.Image image = Aspose.Imaging.Image.Load(part))
                            image.Save(outputPath, options);
                    }

                    PDFConverter.AddImageWatermark(outputPath, toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName());
                }

                logger.WriteLog($"{imageParts.Count} image(s) extracted to {imageFolder}");
            }
        }

        private static ImageOptionsBase CreateImageOptions(string ext)
        {
            switch (ext)
            {
                case "png":
                    return new PngOptions();
                case "jpg":
                case "jpeg":
                    return new JpegOptions();
                case "bmp":
                    return new BmpOptions();
                case "gif":
                    return new GifOptions();
                case "tif":
                case "tiff":
                    return new TiffOptions(TiffExpectedFormat.Default);
                default:
                    throw new NotSupportedException("Extracting images as '" + ext + "' is not supported.");
            }
        }
    }
}
