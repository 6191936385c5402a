using Aspose.Slides;

namespace Document_Viewer.ViewModels.Converters
{
    /// <summary>
    /// Presentation helpers for the converters: the demo watermark.
    /// </summary>
    public static class PresentationConverter
    {
        /// <summary>
        /// Adds a text box with the watermark text to every slide.
        /// </summary>
        public static void AddPresentationWatermark(Presentation presentation, string watermarkText, LogGenerator logger)
        {
            foreach (ISlide slide in presentation.Slides)
                slide.Shapes.AddAutoShape(ShapeType.Rectangle, 50, 200, 600, 100).AddTextFrame(watermarkText);

            logger.WriteLog("Watermark added to every slide.");
        }
    }
}
