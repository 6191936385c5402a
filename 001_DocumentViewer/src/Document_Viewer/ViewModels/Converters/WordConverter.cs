using WordsDocument = Aspose.Words.Document;

namespace Document_Viewer.ViewModels.Converters
{
    /// <summary>
    /// Word-family helpers for the converters: the demo watermark and the final save.
    /// </summary>
    public static class WordConverter
    {
        public static void AddWordWatermark(WordsDocument document, string watermarkText, LogGenerator logger)
        {
            document.Watermark.SetText(watermarkText);
            logger.WriteLog("Watermark added to the Word document.");
        }

        /// <summary>
        /// Saves the document in the given format under the output folder as "name.ext", or
        /// "name (n).ext" when that name is taken, as XPSConverter names its other outputs.
        /// </summary>
        public static void ConvertLargeWordFormatOptimized(WordsDocument document, string outputFolder, string fileName, Aspose.Words.SaveFormat saveFormat, string ext, LogGenerator logger)
        {
            string outputPath = XPSConverter.GetUniqueOutputPath(outputFolder, fileName, ext);

            document.Save(outputPath, saveFormat);
            logger.WriteLog($"Word document saved as {saveFormat}: {outputPath}");
        }
    }
}
