/*
 * Describes one requested conversion: source file, target format and output file.
 */
namespace Document_Viewer.Models.ConversionService
{
    public class ConversionJob
    {
        public string SourceFile { get; set; }
        public string TargetFormat { get; set; }
        public string OutputFile { get; set; }
    }
}
