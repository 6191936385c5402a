// Stand-in for Aspose.Cells, the paid spreadsheet library. The real one loads workbooks into a full
// cell model and saves them in every spreadsheet format. This stand-in keeps only the members the
// program calls, over the shared page model (DocumentModel.cs: a sheet per page, a row per line).
// It loads the XLSX the stand-ins write and saves XLSX, XLSM, XLTX, XLTM and XLAM as the plainest
// XML packages, CSV, and tab-delimited text; XLS (Excel97To2003), XLSB and ODS, which it cannot
// encode in a few lines, are written as tab-delimited text (Excel opens it).
using Aspose.StandIn;

namespace Aspose.Cells
{
    public enum LoadFormat
    {
        Xlsx
    }

    public enum MemorySetting
    {
        MemoryPreference
    }

    public enum SaveFormat
    {
        CSV,
        Excel97To2003,
        Ods,
        TabDelimited,
        Xlam,
        Xlsb,
        Xlsm,
        Xlsx,
        Xltm,
        Xltx
    }

    /// <summary>How to load a workbook; the stand-in reads any workbook it wrote, whatever is set.</summary>
    public sealed class LoadOptions
    {
        public LoadOptions(LoadFormat loadFormat)
        {
        }

        public MemorySetting MemorySetting { get; set; }
    }

    /// <summary>A workbook, read fully into memory at construction.</summary>
    public sealed class Workbook : IDisposable
    {
        private readonly ModelDocument model;

        /// <summary>Reads from the stream's current position.</summary>
        public Workbook(Stream stream, LoadOptions loadOptions)
        {
            model = ModelDocument.Load(stream);
        }

        public void Save(Stream stream, SaveFormat saveFormat) => model.Save(stream, saveFormat switch
        {
            SaveFormat.Xlsm => ModelFormat.Xlsm,
            SaveFormat.Xltx => ModelFormat.Xltx,
            SaveFormat.Xltm => ModelFormat.Xltm,
            SaveFormat.Xlam => ModelFormat.Xlam,
            SaveFormat.CSV => ModelFormat.Csv,
            _ => ModelFormat.Text // TabDelimited; and Excel97To2003, Xlsb, Ods as tab-delimited text
        });

        public void Dispose()
        {
        }
    }
}
