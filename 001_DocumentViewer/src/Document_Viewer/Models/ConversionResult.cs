/*
 * Plain record of one conversion outcome, with a textual Status instead of a flag, the produced
 * OutputPath, any error text and the conversion time.
 */
using System;

namespace Document_Viewer.Models
{
    public class ConversionResult
    {
        public string FileName { get; set; }
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public string TargetFormat { get; set; }
        public string Status { get; set; }
        public string OutputPath { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime ConvertedOn { get; set; }
    }
}
