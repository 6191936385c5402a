/*
 * Embeds a plain white 40 by 30 PNG in a two-page XPS package and runs the image extractor twice,
 * once for JPG and once for TXT, into the same output folder.
 */
using Document_Viewer.ViewModels.Converters;
using LicenseApi;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace DocumentViewer.Tests;

public class ImageExtractorTests : TempFolder
{
    [Fact]
    public void Saves_the_embedded_images_in_the_chosen_format_and_the_text_as_txt()
    {
        var png = new MemoryStream();
        using (var image = new Image<Rgba32>(40, 30, new Rgba32(255, 255, 255)))
            image.SaveAsPng(png);
        string xps = XpsPackage.Write(Path.Combine(_folder, "scan.xps"), XpsPackage.Xps, png.ToArray(), "FirstPageText", "SecondPageText");
        string output = Path.Combine(_folder, "out");
        var logger = new LogGenerator("ImageExtractorTests");

        ImageExtractor.Convert(xps, new List<string> { "JPG" }, output, ToolVersion.Demo, logger, null);
        ImageExtractor.Convert(xps, new List<string> { "TXT" }, output, ToolVersion.Demo, logger, null);

        // The images land in a subfolder named after the package, scan, while the text file sits
        // beside that subfolder as scan.txt.
        string jpg = Assert.Single(Directory.GetFiles(Path.Combine(output, "scan"), "*.jpg"));
        using (var extracted = Image.Load<Rgba32>(jpg))
        {
            Assert.Equal(40, extracted.Width);
            Assert.Equal(30, extracted.Height);
            // The source is pure white (red 255), so a red value below 200 at the centre pixel
            // shows that the Demo run drew over the image.
            Assert.True(extracted[20, 20].R < 200, "the demo watermark is missing");
        }
        string text = File.ReadAllText(Path.Combine(output, "scan.txt"));
        Assert.Contains("FirstPageText", text);
        Assert.Contains("SecondPageText", text);
    }
}
