/*
 * Converts one XPS file into each requested output format. Convert passes each format to
 * ConvertSingle, which picks a format-specific routine that writes a uniquely named file under the
 * output folder, or, for images, a new per-document folder of page images. Most routines load the
 * XPS through Aspose.Pdf's XPS loader and save straight to the target; some go through an
 * in-memory DOCX or XLSX that Aspose.Words or Aspose.Cells saves again, and PowerPoint output may
 * be reopened with Aspose.Slides. PDF output for large inputs or with OCR is built from one-page
 * temporary PDFs, merged in groups and optionally run through Aspose.OCR. Several paths add a
 * watermark when the ToolVersion is D2W or CORE; the format routines log and rethrow failures,
 * while ConvertSingle logs and absorbs them so the remaining formats still run, and forced garbage
 * collections follow each conversion.
 */
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using Document_Viewer.ViewModels.Converters;
using LicenseApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using PdfDocument = Aspose.Pdf.Document;
using PdfSaveOptions = Aspose.Page.XPS.Presentation.Pdf.PdfSaveOptions;
using PresentationDocument = Aspose.Slides.Presentation;
using WordsDocument = Aspose.Words.Document;
using XpsDocument = Aspose.Page.XPS.XpsDocument;

namespace Document_Viewer.ViewModels.Converters
{
    /// <summary>
    /// Holds no fields besides two constants; all state passes through parameters and through files
    /// on disk.
    /// </summary>
    public static class XPSConverter
    {
        /// <summary>
        /// Equals 52,428,800 bytes (50 × 1024 × 1024). ConvertXpsToPdfOptimized compares the XPS
        /// file length against it: strictly smaller files are converted in memory, all others in
        /// page batches through temporary files.
        /// </summary>
        private const long MaxMemorySize = 50L * 1024 * 1024;
        /// <summary>
        /// Pages per temporary PDF in ConvertLargeWithTempBatches, and the BatchSize put into every
        /// PdfSaveOptions built here; with 1, a 3-page XPS becomes part_00000.pdf to
        /// part_00002.pdf, one page each.
        /// </summary>
        private const int ConvBatchSize = 1;

        /// <summary>
        /// Checks that the input exists, creates the output folder, then runs each requested format
        /// in the order given. fileSize is not measured here; it is passed unchanged to
        /// ConvertSingle, where it selects the plain or optimized PDF path. A missing input throws
        /// before any format is tried.
        /// </summary>
        public static void Convert( string xpsPath, IEnumerable<string> targetFormats, string outputFolder, ToolVersion m_ToolVersion, LogGenerator logger, int fileSize)
        {
            if (!File.Exists(xpsPath))
            {
                throw new FileNotFoundException("XPS file not found: " + xpsPath);
            }

            // Created once up front; the per-format routines create it again, which
            // CreateDirectory allows when the folder already exists.
            Directory.CreateDirectory(outputFolder);

            foreach (string format in targetFormats)
            {
                // Each format runs in its own try, so a failure is logged and the loop moves on to
                // the next format; ConvertSingle already logs and absorbs its own exceptions, so
                // this catch sees only what escapes it.
                try
                {
                    ConvertSingle(xpsPath, format, outputFolder, logger, m_ToolVersion, fileSize);
                }
                catch (Exception ex)
                {
                    logger.WriteLog(
                        "XPS conversion failed " + format + ": " + ex.Message, 71, "Convert");
                }
            }
        }

        /// <summary>
        /// Maps a format name, upper-cased with ToUpper, to the routine that writes it; every case
        /// takes the base file name from the XPS path without its extension. Any exception,
        /// including NotSupportedException for an unknown name or the one raised by a null format,
        /// is logged here and not rethrown, so the caller carries on. The finally runs a
        /// collection, a finalizer wait and a second collection after every format, so objects
        /// released by finalizers are reclaimed too.
        /// </summary>
        private static void ConvertSingle(string xpsPath, string format, string outputFolder, LogGenerator logger, ToolVersion toolVersion, int fileSize)
        {
            try
            {
                switch (format.ToUpper())
                {
                    case "PDF":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            var outputPath = GetUniqueOutputPath(outputFolder, fileName, "pdf");
                            // At 50 or less the XPS is saved straight to PDF with default options;
                            // above that, the optimized path runs without OCR and measures the
                            // file itself to choose between memory and batches.
                            if (fileSize <= 50)
                            {
                                using (var xps = new XpsDocument(xpsPath))
                                {
                                    var saveOptions = new PdfSaveOptions();
                                    xps.SaveAsPdf(outputPath, saveOptions);
                                }
                              // Only D2W reopens the saved PDF, adds the watermark and saves it
                              // over the same path; CORE gets no watermark on this path, unlike in
                              // ConvertXpsToPdfOptimized.
                              if (toolVersion == ToolVersion.D2W)
                                {
                                    using (var pdf = new PdfDocument(outputPath))
                                    {
                                        PDFConverter.AddPdfWatermark(pdf, toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
                                        pdf.Save(outputPath);
                                    }
                                }

                            }
                            else
                            {
                                // This routine picks its own unique output name in the output
                                // folder.
                                ConvertXpsToPdfOptimized(xpsPath, outputFolder, fileName, logger, toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName(), false);
                            }

                            break;
                        }
                    case "PDF (OCR)":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);

                            // OCR always takes the optimized path, whatever fileSize is, so the
                            // PDF reaches RunOcr on both the in-memory and the batched route.
                            ConvertXpsToPdfOptimized(
                     xpsPath,
                     outputFolder,
                     fileName,
                     logger,
                     toolVersion,
                     ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                     true);

                            break;
                        }
                    case "DOCX":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            // DOCX has its own routine; the other Word-family formats go through
                            // ConvertWordsFormate.
                            ConvertXpsToDocx(xpsPath, outputFolder, fileName, logger, "docx", toolVersion);
                            break;
                        }

                    case "DOCM":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "docm", toolVersion);
                            break;
                        }
                    case "DOTX":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "dotx", toolVersion);
                            break;
                        }
                    case "XLSX":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            // XLSX is written directly by Aspose.Pdf; the other spreadsheet
                            // formats go through ConvertSpreadSheetFormate, which converts through
                            // an in-memory XLSX.
                            ConvertXpsToExcel(xpsPath, outputFolder, fileName, logger, toolVersion, "xlsx");
                            break;
                        }
                    case "DOT":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "dot", toolVersion);
                            break;
                        }
                    case "DOTM":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "dotm", toolVersion);
                            break;
                        }
                    case "RTF":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "rtf", toolVersion);
                            break;
                        }
                    case "TXT":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "txt", toolVersion);
                            break;
                        }
                    case "ODT":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "odt", toolVersion);
                            break;
                        }
                    case "XLS":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "xls", toolVersion);
                            break;
                        }
                    case "XLSB":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "xlsb", toolVersion);
                            break;
                        }
                    case "ODS":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "ods", toolVersion);
                            break;
                        }
                    case "CSV":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "csv", toolVersion);
                            break;
                        }
                    case "TSV":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "tsv", toolVersion);
                            break;
                        }
                    case "XLSM":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "xlsm", toolVersion);
                            break;
                        }
                    case "XLTX":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "xltx", toolVersion);
                            break;
                        }
                    case "XLTM":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "xltm", toolVersion);
                            break;
                        }
                    case "XLAM":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertSpreadSheetFormate(xpsPath, outputFolder, fileName, logger, "xlam", toolVersion);
                            break;
                        }
                    case "DOC":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "doc", toolVersion);
                            break;
                        }
                    // SVG goes to the Word-format converter, which saves the document as SVG.
                    case "SVG":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertWordsFormate(xpsPath, outputFolder, fileName, logger, "svg", toolVersion);
                            break;
                        }
                    case "EPUB":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsToEpub(xpsPath, outputFolder, fileName, logger, toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName());
                            break;
                        }
                    case "PPTX":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsTopptx(xpsPath, outputFolder, fileName, logger, "pptx", toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName());
                            break;
                        }
                    // PPT and PPTX share one converter; PPT is re-saved from the PPTX that
                    // Aspose.Pdf writes.
                    case "PPT":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsTopptx(xpsPath, outputFolder, fileName, logger, "ppt", toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName());
                            break;
                        }
                    case "HTML":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsToHtml(xpsPath, outputFolder, fileName, logger, toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName());
                            break;
                        }
                    case "PNG":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            // Image formats write one file per page into a new per-document
                            // subfolder, not a single file.
                            ConvertXpsToImage(xpsPath, outputFolder, fileName, logger, "png", toolVersion);
                            break;
                        }
                    case "JPEG":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsToImage(xpsPath, outputFolder, fileName, logger, "jpeg", toolVersion);
                            break;
                        }
                    case "JPG":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsToImage(xpsPath, outputFolder, fileName, logger, "jpg", toolVersion);
                            break;
                        }
                    case "BMP":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsToImage(xpsPath, outputFolder, fileName, logger, "bmp", toolVersion);
                            break;
                        }
                    case "GIF":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsToImage(xpsPath, outputFolder, fileName, logger, "gif", toolVersion);
                            break;
                        }
                    case "TIFF":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsToImage(xpsPath, outputFolder, fileName, logger, "tiff", toolVersion);
                            break;
                        }
                    case "TIF":
                        {
                            var fileName = Path.GetFileNameWithoutExtension(xpsPath);
                            ConvertXpsToImage(xpsPath, outputFolder, fileName, logger, "tif", toolVersion);
                            break;
                        }
                    default:
                        // Unknown names throw here, and the catch below logs the exception without
                        // passing it on.
                        throw new NotSupportedException("XPS to " + format + " is not supported.");
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), 674, "ConvertSingle");
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Writes a PDF to a new unique path: in memory when the file is under MaxMemorySize, in
        /// one-page temporary batches otherwise, and then, if asked, replaced by OCR output. The
        /// watermark applies to D2W and CORE on both routes. The result must exist and have
        /// non-zero length; on any failure the partial PDF is deleted and the exception rethrown,
        /// and CleanupMemory runs in every case.
        /// </summary>
        private static void ConvertXpsToPdfOptimized(string xpsPath, string outputFolder, string fileName, LogGenerator logger, ToolVersion toolVersion, string watermarkText, bool needsOcr)
        {
            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found: " + xpsPath);

            Directory.CreateDirectory(outputFolder);
            string outputPath = GetUniqueOutputPath(outputFolder, fileName, "pdf");

            bool demo = toolVersion == ToolVersion.D2W || toolVersion == ToolVersion.CORE;
            // Example: a 60 MiB file (62,914,560 bytes) is not below 52,428,800, so it takes the
            // batched route.
            bool smallFile = new FileInfo(xpsPath).Length < MaxMemorySize;
            // Times the whole conversion, OCR included, for the completion log line.
            var total = Stopwatch.StartNew();

            try
            {
                if (smallFile)
                    ConvertSmallInMemory(xpsPath, outputPath, demo, toolVersion, watermarkText, needsOcr, logger);
                else
                    ConvertLargeWithTempBatches(xpsPath, outputPath, demo, toolVersion, watermarkText, needsOcr, logger);

                // Both routes must leave a non-empty file at outputPath; otherwise the catch below
                // deletes it and rethrows.
                if (!File.Exists(outputPath) || new FileInfo(outputPath).Length == 0)
                    throw new Exception("Final PDF is missing or empty.");

                logger.WriteLog($"XPS to PDF completed: {outputPath} [Total: {total.ElapsedMilliseconds} ms]", 730, "ConvertXpsToPdfOptimized");
            }
            catch (Exception ex)
            {
                logger.WriteLog($"ConvertXpsToPdfOptimized failed: {ex}", 734, "ConvertXpsToPdfOptimized");
                // Removes any partial file, so a failed run leaves no PDF behind under the unique
                // name.
                TryDelete(outputPath);
                throw;
            }
            finally
            {
                CleanupMemory();
            }
        }

        /// <summary>
        /// Saves the whole XPS to PDF in a MemoryStream, swaps it for a watermarked copy if
        /// required, writes it to outputPath, and only then runs OCR, which rewrites that same
        /// file. The finally disposes whichever stream ms refers to at that point; disposing a
        /// MemoryStream a second time is harmless.
        /// </summary>
        private static void ConvertSmallInMemory(string xpsPath, string outputPath, bool isDemo, ToolVersion toolVersion, string watermarkText, bool needsOcr, LogGenerator logger)
        {
            var ms = new MemoryStream();
            try
            {
                using (var xps = new XpsDocument(xpsPath))
                {
                    xps.SaveAsPdf(ms, BuildPdfOptions());
                }

                if (isDemo)
                {
                    // The old stream is disposed and ms is reassigned, so from here on ms is the
                    // watermarked copy and that is the stream the finally disposes.
                    var watermarkedStream = AddWatermarkInMemory(ms, toolVersion, watermarkText, logger);
                    ms.Dispose();
                    ms = watermarkedStream;
                }

                // Rewound before copying, so the whole PDF is written from its first byte
                // whichever stream ms holds.
                ms.Position = 0;
                // FileMode.Create overwrites any file already at outputPath, and FileShare.None
                // keeps other handles out while it is written.
                using (var fs = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    ms.CopyTo(fs);
                ms.Dispose();

                logger.WriteLog("PDF created (in-memory).", 772, "ConvertSmallInMemory");
                // OCR reads the written file, so it has to come after the copy; RunOcr handles
                // input and output being the same path by writing to a temporary file first.
                if (needsOcr)
                {
                    RunOcr(outputPath, outputPath, logger);
                }
            }
            finally
            {
                ms.Dispose();
            }
        }

        /// <summary>
        /// Loads the PDF from the start of source, applies the watermark and saves into a new
        /// stream that is rewound to 0 before it is returned. The caller disposes source after this
        /// returns and owns the returned stream.
        /// </summary>
        private static MemoryStream AddWatermarkInMemory(MemoryStream source, ToolVersion toolVersion, string watermarkText, LogGenerator logger)
        {
            source.Position = 0;
            var outMs = new MemoryStream();
            using (var pdf = new PdfDocument(source))
            {
                PDFConverter.AddPdfWatermark(pdf, toolVersion, watermarkText, logger);
                pdf.Save(outMs);
            }
            outMs.Position = 0;
            return outMs;
        }

        /// <summary>
        /// Converts a large XPS one batch of ConvBatchSize pages at a time into a fresh folder
        /// under the system temp path. Each batch reopens the XPS, saves its pages, checks the
        /// result, is watermarked if required and is followed by CleanupMemory. The batches are
        /// merged into outputPath; with OCR, each batch is recognised separately and those results
        /// are merged and moved over outputPath. The temp folder and everything in it, merge
        /// intermediates included, is removed at the end whether or not the run succeeds.
        /// </summary>
        private static void ConvertLargeWithTempBatches(string xpsPath, string outputPath, bool isDemo, ToolVersion toolVersion, string watermarkText, bool needsOcr, LogGenerator logger)
        {
            // The GUID in N format (32 hex digits, no dashes) gives every run its own folder.
            string tempDir = Path.Combine(Path.GetTempPath(), "xps_batch_" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(tempDir);

                // Counts pages from the ZIP package instead of loading the document; zero pages
                // throws before any batch is written.
                int pageCount = SafeCountXpsPages(xpsPath);
                if (pageCount == 0)
                    throw new Exception("XPS has no pages.");

                var batchPaths = new List<string>();
                var swBatch = new Stopwatch();

                // Pages are numbered from 1, and end is clipped to pageCount on the last batch;
                // with a batch size of 5 and 12 pages this would give 1-5, 6-10 and 11-12.
                for (int start = 1; start <= pageCount; start += ConvBatchSize)
                {
                    int end = Math.Min(start + ConvBatchSize - 1, pageCount);
                    var pages = Enumerable.Range(start, end - start + 1).ToArray();
                    // The part index comes from batchPaths.Count and is zero-padded to five
                    // digits, so the names sort in page order, for example part_00000.pdf for the
                    // first batch.
                    string batchFile = Path.Combine(tempDir, $"part_{batchPaths.Count:D5}.pdf");

                    swBatch.Restart();
                    // The XPS is reopened for every batch and disposed as soon as that batch's
                    // pages are saved.
                    using (var xps = new XpsDocument(xpsPath))
                        xps.SaveAsPdf(batchFile, BuildPdfOptions(pages));

                    if (!File.Exists(batchFile) || new FileInfo(batchFile).Length == 0)
                        throw new Exception($"Batch {start}-{end} produced no output.");

                    if (isDemo)
                    {
                        // The watermarked copy is written to a sibling file and, once the document
                        // is disposed, moved over batchFile, so the batch keeps the name stored in
                        // batchPaths.
                        string wmFile = batchFile + ".wm";
                        using (var pdf = new PdfDocument(batchFile))
                        {
                            PDFConverter.AddPdfWatermark(pdf, toolVersion, watermarkText, logger);
                            pdf.Save(wmFile);
                        }
                        File.Move(wmFile, batchFile, true);
                    }

                    batchPaths.Add(batchFile);
                    CleanupMemory();

                    // Logs the batch time and process memory through MemInfo.
                    logger.WriteLog($"[Batch] pages {start}-{end}/{pageCount} in {swBatch.ElapsedMilliseconds} ms | {MemInfo()}", 849, "ConvertLargeWithTempBatches");
                }

                // deleteInputs is false, so the batch files survive this merge and the OCR loop
                // below can read them again; intermediate merge files stay in tempDir until the
                // finally deletes the folder.
                MergePdfFiles(batchPaths, outputPath, tempDir, deleteInputs: false, groupSize: 20);
                logger.WriteLog("PDF created (temp batches).", 855, "ConvertLargeWithTempBatches");
                if (needsOcr)
                {
                    var ocrBatchPaths = new List<string>();

                    // OCR runs on each batch file, not on the merged PDF, and each result becomes
                    // its own ocr_NNNNN.pdf.
                    foreach (var batchPath in batchPaths)
                    {
                        string ocrBatchPath = Path.Combine(tempDir, $"ocr_{ocrBatchPaths.Count:D5}.pdf");

                        RunOcr(batchPath, ocrBatchPath, logger);

                        ocrBatchPaths.Add(ocrBatchPath);
                        CleanupMemory();
                    }

                    string ocrFinalPath = Path.Combine(tempDir, "ocr_final.pdf");

                    // Here the OCR parts are deleted as they are merged, because nothing reads
                    // them afterwards.
                    MergePdfFiles(ocrBatchPaths, ocrFinalPath, tempDir, deleteInputs: true, groupSize: 20);

                    // Replaces the plain merged PDF at outputPath with the OCR result.
                    File.Move(ocrFinalPath, outputPath, true);
                }
            }
            finally
            {
                // Errors while deleting the temp folder are swallowed, so they cannot replace the
                // conversion's own result or exception.
                try { if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true); } catch { }
            }
        }

        /// <summary>
        /// Recognises English text in a PDF with Aspose.OCR and saves the results as one multipage
        /// PDF at outputPath. The output goes first to a GUID-suffixed .tmp file next to
        /// outputPath, so inputPath and outputPath may be the same file and a failed run leaves an
        /// existing outputPath as it was. Empty results or an empty output file throw; any failure
        /// is logged and rethrown, and the finally removes the temp file.
        /// </summary>
        private static void RunOcr(string inputPath, string outputPath, LogGenerator logger)
        {
            string ocrTempOutput = outputPath + "." + Guid.NewGuid().ToString("N") + ".tmp";

            try
            {
                // Threads are half the processor count, clamped to 1..4: 8 processors give 4, 3
                // give 1, 1 gives 0, which becomes 1, and 16 give 4.
                var settings = new Aspose.OCR.RecognitionSettings
                {
                    Language = Aspose.OCR.Language.Eng,
                    ThreadsCount = Math.Max(1, Math.Min(4, Environment.ProcessorCount / 2))
                };

                // The engine and the input are both disposed when the method ends, after the
                // results have been saved.
                using var ocrEngine = new Aspose.OCR.AsposeOcr();
                using var ocrInput = new Aspose.OCR.OcrInput(Aspose.OCR.InputType.PDF, null);

                ocrInput.Add(inputPath);

                var results = ocrEngine.Recognize(ocrInput, settings);

                if (results == null || results.Count == 0)
                    throw new Exception("OCR returned no results.");

                // All pages' results go into one PDF, so a multi-page input stays a single file.
                Aspose.OCR.AsposeOcr.SaveMultipageDocument(
                    ocrTempOutput,
                    Aspose.OCR.SaveFormat.Pdf,
                    results);

                if (!File.Exists(ocrTempOutput) || new FileInfo(ocrTempOutput).Length == 0)
                    throw new Exception("OCR output is empty.");

                // Reached only after the checks above, so outputPath is replaced only by a
                // non-empty OCR PDF.
                File.Move(ocrTempOutput, outputPath, true);
            }
            catch (Exception ex)
            {
                logger.WriteLog("OCR failed: " + ex, 918, "RunOcr");
                throw;
            }
            finally
            {
                // After a successful move the temp file no longer exists, so this only removes
                // what a failed run left behind.
                TryDelete(ocrTempOutput);
            }
        }

        /// <summary>
        /// Builds Aspose.Page XPS-to-PDF options: ConvBatchSize as the batch size, the Windows
        /// fonts folder and a Fonts folder under the application base directory as extra font
        /// sources, Flate text compression and automatic image compression. With pages null every
        /// page is converted; otherwise only the page numbers given.
        /// </summary>
        private static PdfSaveOptions BuildPdfOptions(int[] pages = null)
        {
            var opts = new PdfSaveOptions
            {
                BatchSize = ConvBatchSize,
                AdditionalFontsFolders = new[] {
            @"C:\Windows\Fonts",
            Path.Combine(AppContext.BaseDirectory, "Fonts")
        },
                TextCompression = Aspose.Page.XPS.Presentation.Pdf.PdfTextCompression.Flate,
                ImageCompression = Aspose.Page.XPS.Presentation.Pdf.PdfImageCompression.Auto
            };

            if (pages != null) opts.PageNumbers = pages;

            return opts;
        }

        /// <summary>
        /// An XPS file is a ZIP package with one .fpage part per fixed page, so counting those
        /// entries, ignoring case, gives the page count without parsing the document. A file that
        /// is not a valid ZIP makes ZipFile.OpenRead throw.
        /// </summary>
        private static int SafeCountXpsPages(string xpsPath)
        {
            using var package = ZipFile.OpenRead(xpsPath);
            return package.Entries.Count(e => e.FullName.EndsWith(".fpage", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Concatenates files into outputPath in rounds, so no Concatenate call gets more than
        /// groupSize inputs. While more than groupSize files remain, each run of groupSize is
        /// merged into a merge_{round}_{index}.pdf in tempDir and those files form the next round.
        /// Example with groupSize 20 and 45 files: round 0 merges chunks of 20, 20 and 5 into 3
        /// files, and since 3 ≤ 20 they are concatenated into outputPath. The caller's list is not
        /// changed, because files is only reassigned.
        /// </summary>
        private static void MergePdfFiles(
    List<string> files,
    string outputPath,
    string tempDir,
    bool deleteInputs,
    int groupSize = 20)
        {
            var editor = new Aspose.Pdf.Facades.PdfFileEditor();
            // Records the files this method created, so they are deleted once merged even when
            // deleteInputs is false; the caller's original files are deleted only when
            // deleteInputs is true.
            var createdIntermediates = new HashSet<string>();

            int round = 0;
            while (files.Count > groupSize)
            {
                var nextLevel = new List<string>();

                for (int i = 0; i < files.Count; i += groupSize)
                {
                    var chunk = files.Skip(i).Take(groupSize).ToArray();

                    // A lone trailing file is carried into the next round unmerged; for example 41
                    // files split into 20, 20 and 1, and the third entry of the next round is the
                    // original file itself.
                    if (chunk.Length == 1)
                    {
                        nextLevel.Add(chunk[0]);
                        continue;
                    }

                    // The index is the file's position in the next round, which counts carried
                    // files too, so names stay unique within a round.
                    string chunkOut = Path.Combine(tempDir, $"merge_{round}_{nextLevel.Count:D4}.pdf");
                    editor.Concatenate(chunk, chunkOut);

                    createdIntermediates.Add(chunkOut);

                    foreach (var f in chunk)
                        if (deleteInputs || createdIntermediates.Contains(f))
                            TryDelete(f);

                    nextLevel.Add(chunkOut);
                }

                files = nextLevel;
                round++;
            }

            // Callers pass at least one file, since zero pages throws earlier; a single file is
            // copied instead of concatenated, and the source stays in place for the cleanup below.
            if (files.Count == 1)
            {
                File.Copy(files[0], outputPath, true);
            }
            else
            {
                editor.Concatenate(files.ToArray(), outputPath);
            }


            // files now holds the final round, which may mix intermediates and originals; with
            // deleteInputs false any remaining intermediates are left for the caller's temp folder
            // cleanup.
            if (deleteInputs)
            {
                foreach (var f in files)
                    TryDelete(f);
            }
        }
        /// <summary>
        /// Integer division by 1,048,576 turns bytes into whole MiB, so 157,810,688 bytes shows as
        /// 150. The Process object is disposed after it is read.
        /// </summary>
        private static string MemInfo()
        {
            using var p = Process.GetCurrentProcess();
            return $"WS={p.WorkingSet64 / 1048576} MB, Private={p.PrivateMemorySize64 / 1048576} MB, GC={GC.GetTotalMemory(false) / 1048576} MB";
        }


        /// <summary>
        /// Best-effort delete: a missing file is skipped and any exception, such as one for a
        /// locked file, is ignored.
        /// </summary>
        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }

        /// <summary>
        /// Forces full, blocking, compacting collections with a finalizer wait between them, then
        /// requests a one-time large object heap compaction, which the final GC.Collect carries out
        /// before the setting resets. Called after each batch, each OCR part and each format
        /// routine to bring memory down between large steps.
        /// </summary>
        private static void CleanupMemory()
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);
            GC.WaitForPendingFinalizers();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }

        /// <summary>
        /// Loads the XPS through Aspose.Pdf and saves DOCX with textbox recognition and bullet
        /// detection, single-threaded and without glyph caching or font re-saving, then checks that
        /// the file exists and is not empty. For D2W and CORE the DOCX is reopened in Aspose.Words,
        /// watermarked and saved over the same path. Failures are logged and rethrown;
        /// CleanupMemory runs in every case.
        /// </summary>
        private static void ConvertXpsToDocx(string xpsPath, string outputFolder, string fileName, LogGenerator logger, string ext, ToolVersion toolVersion)
        {
            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found: " + xpsPath);

            Directory.CreateDirectory(outputFolder);

            string outputPath = GetUniqueOutputPath(outputFolder, fileName, ext);

            try
            {
                var xpsLoadOptions = new Aspose.Pdf.XpsLoadOptions();

                using (var pdfDocument = new PdfDocument(xpsPath, xpsLoadOptions))
                {
                    var saveOptions = new DocSaveOptions
                    {
                        Format = DocSaveOptions.DocFormat.DocX,
                        Mode = DocSaveOptions.RecognitionMode.Textbox,
                        RecognizeBullets = true,
                        CacheGlyphs = false,
                        IsMultiThreading = false,
                        ReSaveFonts = false
                    };

                    pdfDocument.Save(outputPath, saveOptions);
                    pdfDocument.FreeMemory();
                }

                if (!File.Exists(outputPath))
                    throw new Exception("DOCX file was not created.");

                var info = new FileInfo(outputPath);

                if (info.Length == 0)
                    throw new Exception("Generated DOCX is empty.");
                // The watermark step comes after the existence and length checks, so only a
                // verified DOCX is reopened.
                if (toolVersion == ToolVersion.D2W || toolVersion == ToolVersion.CORE)
                {
                    var doc = new WordsDocument(outputPath);
                    WordConverter.AddWordWatermark(doc, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
                    doc.Save(outputPath);

                }

            }
            catch (Exception ex)
            {
                logger.WriteLog($"XPS -> DOCX failed: {ex}", 1084, "ConvertXpsToDocx");
                throw;
            }
            finally
            {
                // Force memory cleanup after every file
                CleanupMemory();
            }
        }

        /// <summary>
        /// Writes Word-family formats. DOC is saved directly by Aspose.Pdf to a unique path and,
        /// for D2W and CORE, watermarked through Aspose.Words. Every other extension is made by
        /// saving DOCX into a MemoryStream, loading it as an Aspose.Words document and passing it
        /// to WordConverter.ConvertLargeWordFormatOptimized with the format from
        /// GetSaveFormatFromExtension, together with outputFolder and fileName. Argument errors
        /// throw before the try, so they are not logged here.
        /// </summary>
        private static void ConvertWordsFormate(string xpsPath, string outputFolder, string fileName, LogGenerator logger, string ext, ToolVersion toolVersion)
        {
            if (string.IsNullOrWhiteSpace(xpsPath))
                throw new ArgumentException("XPS path cannot be empty.", nameof(xpsPath));

            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found: " + xpsPath, xpsPath);

            if (string.IsNullOrWhiteSpace(outputFolder))
                throw new ArgumentException("Output folder cannot be empty.", nameof(outputFolder));

            Directory.CreateDirectory(outputFolder);

            try
            {
                // DOC: direct Aspose.Pdf XPS -> DOC
                if (string.Equals(ext, "doc", StringComparison.OrdinalIgnoreCase))
                {
                    string docOutput = GetUniqueOutputPath(outputFolder, fileName, "doc");
                    var loadOptions = new Aspose.Pdf.XpsLoadOptions();

                    using (var pdfDocument = new PdfDocument(xpsPath, loadOptions))
                    {
                        var saveOptions = new DocSaveOptions
                        {
                            Format = DocSaveOptions.DocFormat.Doc,
                            Mode = DocSaveOptions.RecognitionMode.Textbox,
                            RecognizeBullets = true,
                            CacheGlyphs = false,
                            IsMultiThreading = false,
                            ReSaveFonts = false
                        };

                        pdfDocument.Save(docOutput, saveOptions);
                        pdfDocument.FreeMemory(); 
                    }
                    if (toolVersion == ToolVersion.D2W || toolVersion == ToolVersion.CORE)
                    {
                        var doc = new WordsDocument(docOutput);
                        WordConverter.AddWordWatermark(doc, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
                        doc.Save(docOutput);

                    }
                    // Returning skips the DOCX route; the finally still runs CleanupMemory.
                    return;
                }

                // Other Word formats via intermediate DOCX + Aspose.Words
                using (var docxStream = new MemoryStream())
                {
                    using (var pdfDocument = new PdfDocument(xpsPath, new Aspose.Pdf.XpsLoadOptions()))
                    {
                        var docxSaveOptions = new DocSaveOptions
                        {
                            Format = DocSaveOptions.DocFormat.DocX,
                            Mode = DocSaveOptions.RecognitionMode.Textbox,
                            RecognizeBullets = true,
                            CacheGlyphs = false,
                            IsMultiThreading = false,
                            ReSaveFonts = false
                        };

                        pdfDocument.Save(docxStream, docxSaveOptions);
                        pdfDocument.FreeMemory();
                    }

                    // Rewound so Aspose.Words reads the DOCX from its first byte.
                    docxStream.Position = 0;

                    // The Words document is created and handed on inside the using block, before
                    // docxStream is disposed.
                    var wordsDocument = new WordsDocument(docxStream);
                    WordConverter.ConvertLargeWordFormatOptimized(
                        wordsDocument,
                        outputFolder,
                        fileName,
                        GetSaveFormatFromExtension(ext),
                        ext,
                        logger);
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog($"XPS -> {ext} failed: {ex}", 1192, "ConvertWordsFormate");
                throw;
            }
            finally
            {
                CleanupMemory();
            }
        }

        /// <summary>
        /// Writes spreadsheet formats other than XLSX. It saves XLSX into a MemoryStream, loads
        /// that with Aspose.Cells, and saves the workbook through a 64 KiB buffered file stream in
        /// the format from GetSpreadsheetSaveFormat. XLSX itself is passed to ConvertXpsToExcel. A
        /// missing or empty result throws; the catch logs the failure, deletes any partial file and
        /// rethrows.
        /// </summary>
        private static void ConvertSpreadSheetFormate( string xpsPath, string outputFolder, string fileName, LogGenerator logger, string ext, ToolVersion toolVersion)
        {
            if (string.IsNullOrWhiteSpace(xpsPath))
                throw new ArgumentException("XPS path cannot be empty.", nameof(xpsPath));

            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found: " + xpsPath, xpsPath);

            if (string.IsNullOrWhiteSpace(outputFolder))
                throw new ArgumentException("Output folder cannot be empty.", nameof(outputFolder));

            Directory.CreateDirectory(outputFolder);

            // Reserved before the try so the catch can delete it; for xlsx, ConvertXpsToExcel
            // picks its own path.
            string outputPath = GetUniqueOutputPath(outputFolder, fileName, ext);

            try
            {
                if (string.Equals(ext, "xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    ConvertXpsToExcel(xpsPath, outputFolder, fileName, logger, toolVersion, "xlsx");
                    return;
                }

                using (var xlsxStream = new MemoryStream())
                {
                    using (var pdfDocument = new PdfDocument(xpsPath, new Aspose.Pdf.XpsLoadOptions()))
                    {
                        var xlsxSaveOptions = new ExcelSaveOptions
                        {
                            Format = ExcelSaveOptions.ExcelFormat.XLSX,
                            MinimizeTheNumberOfWorksheets = false,
                            InsertBlankColumnAtFirst = false,
                            UniformWorksheets = false
                        };

                        pdfDocument.Save(xlsxStream, xlsxSaveOptions);
                        pdfDocument.FreeMemory();
                    }

                    xlsxStream.Position = 0;
                    // LoadFormat is set to Xlsx because the stream holds the XLSX just written;
                    // MemoryPreference is Aspose.Cells' low-memory setting.
                    var loadOptions = new Aspose.Cells.LoadOptions(Aspose.Cells.LoadFormat.Xlsx)
                    {
                        MemorySetting = Aspose.Cells.MemorySetting.MemoryPreference
                    };

                    using (var workbook = new Aspose.Cells.Workbook(xlsxStream, loadOptions))
                    {
                        var saveFormat = GetSpreadsheetSaveFormat(ext);

                        using (var outputStream = new FileStream(
                            outputPath,
                            FileMode.Create,
                            FileAccess.Write,
                            FileShare.None,
                            65536))
                        {
                            workbook.Save(outputStream, saveFormat);
                            outputStream.Flush();
                        }
                    }
                }

                // Checked after the streams are closed, so the length is the size of the flushed
                // file.
                if (!File.Exists(outputPath) || new FileInfo(outputPath).Length == 0)
                {
                    throw new Exception("Spreadsheet " + ext.ToUpperInvariant() + " was not created or is empty.");
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"XPS -> {ext} spreadsheet conversion failed: {ex}",
                    1287,
                    "ConvertSpreadSheetFormate");

                // Best-effort delete, so a failed conversion leaves no partial spreadsheet behind.
                try
                {
                    if (File.Exists(outputPath))
                    {
                        File.Delete(outputPath);
                    }
                }
                catch
                {
                }

                throw;
            }
            finally
            {
                // Always clean up after each spreadsheet conversion
                CleanupMemory();
            }
        }
        /// <summary>
        /// Maps an extension to an Aspose.Words save format after trimming and lower-casing it;
        /// null, blank and unknown values give Docx, and " TXT " gives Text.
        /// </summary>
        private static Aspose.Words.SaveFormat GetSaveFormatFromExtension(string ext)
        {
            if (string.IsNullOrWhiteSpace(ext))
                return Aspose.Words.SaveFormat.Docx;

            switch (ext.Trim().ToLowerInvariant())
            {
                case "docm":
                    return Aspose.Words.SaveFormat.Docm;

                case "doc":
                    return Aspose.Words.SaveFormat.Doc;

                case "docx":
                    return Aspose.Words.SaveFormat.Docx;

                case "dot":
                    return Aspose.Words.SaveFormat.Dot;

                case "dotm":
                    return Aspose.Words.SaveFormat.Dotm;

                case "dotx":
                    return Aspose.Words.SaveFormat.Dotx;

                case "rtf":
                    return Aspose.Words.SaveFormat.Rtf;

                case "txt":
                    return Aspose.Words.SaveFormat.Text;

                case "odt":
                    return Aspose.Words.SaveFormat.Odt;

                case "svg":
                    return Aspose.Words.SaveFormat.Svg;

                default:
                    return Aspose.Words.SaveFormat.Docx;
            }
        }
        /// <summary>
        /// Maps an extension to an Aspose.Cells save format without trimming it; null passes
        /// through ?. as a null switch value and, like any unknown string, gives Xlsx. tsv maps to
        /// TabDelimited and xls to Excel97To2003.
        /// </summary>
        private static Aspose.Cells.SaveFormat GetSpreadsheetSaveFormat(string extension)
        {
            switch (extension?.ToLowerInvariant())
            {
                case "ods":
                    return Aspose.Cells.SaveFormat.Ods;

                case "csv":
                    return Aspose.Cells.SaveFormat.CSV;

                case "tsv":
                    return Aspose.Cells.SaveFormat.TabDelimited;

                case "xls":
                    return Aspose.Cells.SaveFormat.Excel97To2003;

                case "xlsx":
                    return Aspose.Cells.SaveFormat.Xlsx;

                case "xlsm":
                    return Aspose.Cells.SaveFormat.Xlsm;

                case "xltx":
                    return Aspose.Cells.SaveFormat.Xltx;

                case "xltm":
                    return Aspose.Cells.SaveFormat.Xltm;

                case "xlam":
                    return Aspose.Cells.SaveFormat.Xlam;

                case "xlsb":
                    return Aspose.Cells.SaveFormat.Xlsb;

                default:
                    return Aspose.Cells.SaveFormat.Xlsx;
            }
        }

        /// <summary>
        /// Converts XPS to a presentation through Aspose.Pdf, with slides kept as editable content,
        /// not images. Aspose.Pdf writes PPTX; for "ppt" Aspose.Slides saves it again as PPT.
        /// </summary>
        private static void ConvertXpsTopptx(string xpsPath, string outputFolder, string fileName, LogGenerator logger, string ext, ToolVersion toolVersion, string watermarkText)
        {
            // The output path is reserved with the requested extension, so a PPT request gets a
            // .ppt name even though Aspose.Pdf first writes PPTX content there.
            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found: " + xpsPath);

            Directory.CreateDirectory(outputFolder);
            string outputPath = GetUniqueOutputPath(outputFolder, fileName, ext);
            bool demo = toolVersion == ToolVersion.D2W || toolVersion == ToolVersion.CORE;
            // legacyPpt selects the Aspose.Slides save format below; plain PPTX without a
            // watermark never goes through Aspose.Slides.
            bool legacyPpt = string.Equals(ext, "ppt", StringComparison.OrdinalIgnoreCase);

            try
            {
                var loadOptions = new Aspose.Pdf.XpsLoadOptions();

                using (var pdfDocument = new PdfDocument(xpsPath, loadOptions))
                {
                    var saveOptions = new PptxSaveOptions
                    {
                        SlidesAsImages = false,
                    };

                    pdfDocument.Save(outputPath, saveOptions);
                    pdfDocument.FreeMemory();
                }

                // Checked before reopening, so Aspose.Slides only receives a non-empty file.
                if (!File.Exists(outputPath) || new FileInfo(outputPath).Length == 0)
                    throw new Exception("Generated PowerPoint document is empty or missing.");

                if (demo || legacyPpt)
                {
                    // The watermark and the PPT format are written to a temporary file and moved
                    // over the original, because the presentation is still open from outputPath
                    // while it is saved.
                    string tempOutput = outputPath + ".wm.tmp";
                    using (var presentation = new PresentationDocument(outputPath))
                    {
                        if (demo)
                            PresentationConverter.AddPresentationWatermark(presentation, watermarkText, logger);
                        presentation.Save(tempOutput, legacyPpt ? Aspose.Slides.Export.SaveFormat.Ppt : Aspose.Slides.Export.SaveFormat.Pptx);
                    }

                    File.Move(tempOutput, outputPath, true);
                }
                // The log text says PPTX for both extensions.
                logger.WriteLog("XPS -> PPTX completed: " + outputPath, 1426, "ConvertXpsTopptx");
            }
            catch (Exception ex)
            {
                logger.WriteLog($"XPS -> PPTX failed: {ex}", 1430, "ConvertXpsTopptx");
                throw;
            }
            finally
            {
                // Force memory cleanup after every file
                CleanupMemory();
            }
        }
        /// <summary>
        /// Logs the managed heap size in whole MiB; GetTotalMemory(false) reads it without forcing
        /// a collection first.
        /// </summary>
        private static void LogMemory(string message, LogGenerator logger)
        {
            long memoryMb = GC.GetTotalMemory(false) / 1024 / 1024;

            logger.WriteLog(
                $"{message} Memory: {memoryMb} MB",
                1444,
                "LogMemory");
        }

        /// <summary>
        /// Renders each page to its own image file. The fileName argument is replaced by a
        /// sanitised name taken from the XPS path, and outputFolder by a new per-document subfolder
        /// from GetDocumentOutputFolder, so each run writes name_1.ext, name_2.ext and so on into a
        /// fresh folder. Every page image is checked for non-zero length and, for D2W and CORE,
        /// watermarked through PDFConverter.AddImageWatermark. A failure is logged and rethrown;
        /// pages already written stay on disk.
        /// </summary>
        private static void ConvertXpsToImage(string xpsPath, string outputFolder, string fileName, LogGenerator logger, string ext, ToolVersion toolVerson)
        {
            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found: " + xpsPath);

            try
            {
                fileName = GetSafeFileNameFromXps(xpsPath);

                outputFolder = GetDocumentOutputFolder(outputFolder, fileName);

                Directory.CreateDirectory(outputFolder);

                var xpsLoadOptions = new Aspose.Pdf.XpsLoadOptions();

                using (var pdfDocument = new PdfDocument(xpsPath, xpsLoadOptions))
                {
                    // One resolution of 100 is shared by every page and every image device.
                    var imageResolution = new Resolution(100);

                    // Aspose.Pdf pages are numbered from 1 to Count, so the loop covers every page
                    // and file names match page numbers, for example report_1.png for the first
                    // page.
                    for (int pageNumber = 1; pageNumber <= pdfDocument.Pages.Count; pageNumber++)
                    {
                        string pageImagePath = Path.Combine(
                            outputFolder,
                            $"{fileName}_{pageNumber}.{ext}");

                        string directory = Path.GetDirectoryName(pageImagePath);

                        if (!string.IsNullOrEmpty(directory))
                            Directory.CreateDirectory(directory);

                        // Written through a 64 KiB buffer and flushed before the stream closes and
                        // before the file length is checked.
                        using (FileStream imageStream = new FileStream(
                            pageImagePath,
                            FileMode.Create,
                            FileAccess.Write,
                            FileShare.None,
                            65536))
                        {
                            RenderXpsPageToImage(
                                pdfDocument.Pages[pageNumber],
                                imageStream,
                                ext,
                                imageResolution);

                            imageStream.Flush();
                        }

                        // A zero-length image stops the whole run, and later pages are not
                        // rendered.
                        if (!File.Exists(pageImagePath) || new FileInfo(pageImagePath).Length == 0)
                        {
                            throw new Exception(
                                "Generated " + ext.ToUpperInvariant() +
                                " is empty or was not created: " + pageImagePath);
                        }

                        if (toolVerson == ToolVersion.D2W || toolVerson == ToolVersion.CORE)
                        {
                            // The watermark call gets the image path only after the image stream
                            // is closed and the file has been checked.
                            PDFConverter.AddImageWatermark(pageImagePath, toolVerson, ApplicationConfig.GetObject.GetToolObject().GetToolName());
                        }
                    }
                    pdfDocument.FreeMemory();
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"XPS -> {ext} failed: {ex}",
                    1517,
                    "ConvertXpsToImage");

                throw;
            }
            finally
            {
                // Clean up after every image conversion
                CleanupMemory();
            }
        }

        /// <summary>
        /// Picks an Aspose.Pdf image device by format name, ignoring case, and renders the single
        /// page into the output stream at the given resolution. JPG and JPEG share JpegDevice, TIF
        /// and TIFF share TiffDevice, and any other name also renders JPEG.
        /// </summary>
        private static void RenderXpsPageToImage(
    Aspose.Pdf.Page page,
    Stream output,
    string format,
    Aspose.Pdf.Devices.Resolution resolution)
        {
            // ------------------------------------------------
            // DETERMINE IMAGE TYPE USING Aspose.Pdf.Devices
            // ------------------------------------------------
            switch (format.ToUpperInvariant())
            {
                case "PNG":

                    new PngDevice(resolution).Process(page, output);

                    break;

                case "JPG":
                case "JPEG":

                    new JpegDevice(resolution).Process(page, output);

                    break;

                case "BMP":

                    new BmpDevice(resolution).Process(page, output);

                    break;

                case "GIF":

                    new GifDevice(resolution).Process(page, output);

                    break;

                case "TIF":
                case "TIFF":

                    new TiffDevice(resolution).Process(page, output);

                    break;

                default:

                    // Default fallback
                    new JpegDevice(resolution).Process(page, output);

                    break;
            }
        }

        /// <summary>
        /// Builds a base name that can be used in the file system: the XPS name without its
        /// extension gets slashes and every character from Path.GetInvalidFileNameChars replaced by
        /// '_', then surrounding whitespace and trailing dots trimmed. For example "draft..xps"
        /// gives "draft." from GetFileNameWithoutExtension and "draft" after TrimEnd. A name made
        /// only of dots or spaces comes back empty.
        /// </summary>
        private static string GetSafeFileNameFromXps(string xpsPath)
        {
            string name = Path.GetFileNameWithoutExtension(xpsPath);

            // Remove any weird separators if present
            name = name.Replace("\\", "_")
                       .Replace("/", "_");

            // Remove invalid filename characters
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            return name.Trim().TrimEnd('.');
        }
        /// <summary>
        /// Loads the XPS as a PDF, watermarks the loaded document for D2W and CORE, and saves EPUB
        /// to a unique path. A missing or empty EPUB throws; failures are logged and rethrown, and
        /// CleanupMemory runs in every case.
        /// </summary>
        public static void ConvertXpsToEpub(string xpsPath, string outputFolder, string fileName, LogGenerator logger, ToolVersion toolVersion, string watermarkText)
        {
            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found : " + xpsPath);

            Directory.CreateDirectory(outputFolder);

            string outputPath = GetUniqueOutputPath(outputFolder, fileName, "epub");
            bool demo = toolVersion == ToolVersion.D2W || toolVersion == ToolVersion.CORE;

            try
            {
                var loadOptions = new Aspose.Pdf.XpsLoadOptions();

                using (var pdfDocument = new PdfDocument(xpsPath, loadOptions))
                {
                    // The watermark goes into the loaded document before Save, so it is carried
                    // into the EPUB without a second pass.
                    if (demo)
                        PDFConverter.AddPdfWatermark(pdfDocument, toolVersion, watermarkText, logger);
                    pdfDocument.Save(outputPath, Aspose.Pdf.SaveFormat.Epub);
                    pdfDocument.FreeMemory();
                }

                if (!File.Exists(outputPath) || new FileInfo(outputPath).Length == 0)
                    throw new Exception("Generated EPUB is empty or missing.");
            }
            catch (Exception ex)
            {
                logger.WriteLog($"XPS -> EPUB failed: {ex}", 1622, "ConvertXpsToEpub");
                throw;
            }
            finally
            {
                // Force memory cleanup after every file
                CleanupMemory();
            }
        }

        /// <summary>
        /// Loads the XPS as a PDF, watermarks it before saving for D2W and CORE, and writes a
        /// single HTML file with every part embedded and no split into pages. A missing or empty
        /// result throws InvalidOperationException; the catch logs the input path and the
        /// exception, deletes any partial output and rethrows.
        /// </summary>
        public static void ConvertXpsToHtml(
            string xpsPath,
            string outputFolder,
            string fileName,
            LogGenerator logger,
            ToolVersion toolVersion,
            string watermarkText)
        {
            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found.", xpsPath);

            Directory.CreateDirectory(outputFolder);

            string outputPath = GetUniqueOutputPath(outputFolder, fileName, "html");
            bool demo = toolVersion == ToolVersion.D2W || toolVersion == ToolVersion.CORE;

            try
            {
                var loadOptions = new Aspose.Pdf.XpsLoadOptions();

                using (var pdfDocument = new PdfDocument(xpsPath, loadOptions))
                {
                    if (demo)
                        PDFConverter.AddPdfWatermark(pdfDocument, toolVersion, watermarkText, logger);

                    var saveOptions = new HtmlSaveOptions
                    {
                        PartsEmbeddingMode = HtmlSaveOptions.PartsEmbeddingModes.EmbedAllIntoHtml,
                        SplitIntoPages = false
                    };

                    pdfDocument.Save(outputPath, saveOptions);
                    pdfDocument.FreeMemory();
                }

                if (!File.Exists(outputPath) || new FileInfo(outputPath).Length == 0)
                    throw new InvalidOperationException("Generated HTML is empty or missing.");

                logger.WriteLog("XPS -> HTML completed: " + outputPath, 1679, "ConvertXpsToHtml");
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"XPS -> HTML failed. File: {xpsPath}. Exception: {ex.ToString()}",
                    1683,"ConvertXpsToHtml");

                try
                {
                    if (File.Exists(outputPath))
                        File.Delete(outputPath);
                }
                catch
                {
                }

                throw;
            }
            finally
            {
                CleanupMemory();
            }
        }

        /// <summary>
        /// Returns folder/name.ext if no file has that name, otherwise the first free "name
        /// (n).ext" for n = 1, 2 and so on; with report.pdf and report (1).pdf present it returns
        /// report (2).pdf. It only checks existence and creates nothing, so the file appears only
        /// when the caller writes it.
        /// </summary>
        public static string GetUniqueOutputPath(string outputFolder, string fileName, string extension)
        {
            string basePath = Path.Combine(outputFolder, fileName + "." + extension);

            if (!File.Exists(basePath))
                return basePath;

            int counter = 1;
            while (true)
            {
                string newPath = Path.Combine(outputFolder, $"{fileName} ({counter}).{extension}");

                if (!File.Exists(newPath))
                    return newPath;

                counter++;
            }
        }
        /// <summary>
        /// Saves the XPS as XLSX through Aspose.Pdf's Excel export, with worksheet minimising, a
        /// leading blank column and uniform worksheets all turned off. ext only names the file; the
        /// format is always XLSX. An empty result throws, and on any failure the partial file is
        /// deleted before the exception is rethrown.
        /// </summary>
        private static void ConvertXpsToExcel( string xpsPath, string outputFolder, string fileName, LogGenerator logger, ToolVersion toolVersion, string ext)
        {
            if (!File.Exists(xpsPath))
                throw new FileNotFoundException("XPS file not found: " + xpsPath);

            Directory.CreateDirectory(outputFolder);

            string outputPath = GetUniqueOutputPath(outputFolder, fileName, ext);

            try
            {
                var loadOptions = new Aspose.Pdf.XpsLoadOptions();

                using (var pdfDocument = new PdfDocument(xpsPath, loadOptions))
                {
                    var saveOptions = new ExcelSaveOptions
                    {
                        Format = ExcelSaveOptions.ExcelFormat.XLSX,
                        MinimizeTheNumberOfWorksheets = false,
                        InsertBlankColumnAtFirst = false,
                        UniformWorksheets = false
                    };

                    pdfDocument.Save(outputPath, saveOptions);
                    pdfDocument.FreeMemory();
                }

                if (!File.Exists(outputPath) || new FileInfo(outputPath).Length == 0)
                    throw new Exception("Generated XLSX is empty or missing.");
            }
            catch (Exception ex)
            {
                logger.WriteLog($"XPS -> XLSX failed: {ex}", 1772, "ConvertXpsToExcel");

                if (File.Exists(outputPath))
                {
                    try
                    {
                        File.Delete(outputPath);
                    }
                    catch
                    {
                    }
                }

                throw;
            }
            finally
            {
                // Force memory cleanup after every file
                CleanupMemory();
            }
        }

        /// <summary>
        /// Returns a folder path under outputFolder that does not exist yet and creates it: first
        /// the plain name, then name(1), name(2) and so on, with no space, unlike
        /// GetUniqueOutputPath. With scan and scan(1) present, counter reaches 2 and scan(2) is
        /// created.
        /// </summary>
        private static string GetDocumentOutputFolder(string outputFolder, string fileName)
        {
            string documentFolder = Path.Combine(outputFolder, fileName);

            int counter = 0;
            while (Directory.Exists(documentFolder))
            {
                counter++;
                documentFolder = Path.Combine(outputFolder, $"{fileName}({counter})");
            }

            Directory.CreateDirectory(documentFolder);

            return documentFolder;
        }
    }

}
