/*
 * Converts an OXPS package into PDF, OCR-processed PDF, Word-family, XLSX, PPT or PPTX, EPUB, HTML
 * and raster image files using the Aspose libraries. Convert cleans and de-duplicates the
 * requested format names and hands each one to ConvertSingle, which picks one pipeline per format.
 * An exception in one format is logged, and the next format still runs. The Word, PowerPoint and
 * HTML pipelines, and the PDF pipeline for documents over 50 pages, split the document into page
 * ranges, render each range to a temporary PDF under the system temp folder, then convert and
 * merge the pieces. Between steps they request garbage collections to keep memory down, and on
 * failure they remove partial output and their temporary folders before rethrowing.
 */
using ApplicationConfig;
using Aspose.OCR;
using Aspose.Page.XPS;
using Aspose.Page.XPS.Presentation.Pdf;
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using Aspose.Pdf.Facades;
using Aspose.Slides;
using Aspose.Words;
using LicenseApi;
using System.Diagnostics;
using System.IO;
using Document = Aspose.Pdf.Document;
using PdfSaveOptions = Aspose.Page.XPS.Presentation.Pdf.PdfSaveOptions;
using SaveFormat = Aspose.Words.SaveFormat;

namespace Document_Viewer.ViewModels.Converters
{

    /// <summary>
    /// Every member is static, and the only fields are the two constants below. The process-wide
    /// state it touches is the Aspose.Pdf font repository and the garbage collector's large object
    /// heap setting.
    /// </summary>
    public static class OXPSConverter
    {

        /// <summary>
        /// Used in two ways: as Aspose.Page's PdfSaveOptions.BatchSize everywhere, and as the
        /// page-range size of the OCR path's batched conversion. At 1, TryConvertOxpsToPdfInBatches
        /// writes one part PDF per page, so a 40-page document produces 40 parts before the merge.
        /// Changing the value changes both uses at once.
        /// </summary>
        private const int OxpsConvBatchSize = 1;
        /// <summary>
        /// Number of pages handed to each Aspose.OCR recognition call in RunAsposeOcrBatched. At 1,
        /// every page is recognised and saved as its own temporary PDF: 12 pages give ocr_0000.pdf
        /// through ocr_0011.pdf, which are then concatenated.
        /// </summary>
        private const int OxpsOcrBatchSize = 1; 

        /// <summary>
        /// Converts an OXPS file into one or more target formats.
        /// </summary>
        /// <param name="oxpsPath">Source OXPS file path.</param>
        /// <param name="targetFormats">
        /// Example: PDF, DOCX, DOC, DOT, DOTX, DOTM, XLSX, PPTX, PPT, EPUB, HTML, PNG, JPG, BMP, GIF, TIF
        /// </param>
        /// <param name="outputFolder">Output folder.</param>
        /// <param name="toolVersion">License tool version.</param>
        /// <param name="logger">Logger.</param>
        public static void Convert(
            string oxpsPath,
            IEnumerable<string> targetFormats,
            string outputFolder,
            ToolVersion toolVersion,
            LogGenerator logger,
            int fileSize)
        {
            // These checks run before anything is created. A blank path, a null format list or
            // logger, or a missing, empty or non-.oxps source throws straight to the caller,
            // because this call sits outside the per-format catch below.
            ValidateArguments(
                oxpsPath,
                targetFormats,
                outputFolder,
                logger);

            // Creating a folder that already exists does nothing, so this call and the later
            // CreateDirectory calls inside each pipeline do not conflict.
            Directory.CreateDirectory(outputFolder);

            // Blank entries are dropped before NormalizeFormat runs, so its empty-format exception
            // is never raised from here. Normalising first turns " .pdf", "PDF" and "pdf" into
            // "PDF", and Distinct then keeps one of them, so a format listed twice is converted
            // once. "PDF (OCR)" comes through normalisation unchanged and matches its case label
            // exactly.
            string[] normalizedFormats = targetFormats
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => NormalizeFormat(x))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            // A list made only of null or blank strings ends up empty here and is rejected as an
            // argument error instead of silently doing nothing.
            if (normalizedFormats.Length == 0)
            {
                throw new ArgumentException(
                    "No target formats were supplied.",
                    nameof(targetFormats));
            }

            // Formats run one after another in the order they first appear in targetFormats. Each
            // writes its own file or folder under outputFolder.
            foreach (string format in normalizedFormats)
            {
                try
                {
                    // The inner catch logs and swallows each format's exception, including
                    // NotSupportedException for unknown names. One failing format therefore never
                    // stops the others, and Convert returns normally even if every format failed;
                    // only the log shows what went wrong.
                    try
                    {
                        ConvertSingle(
                            oxpsPath,
                            format,
                            outputFolder,
                            toolVersion,
                            logger,
                            fileSize);
                    }
                    catch (Exception ex)
                    {
                        // The full exception text, including its stack and inner exceptions, goes
                        // to the log. Most pipelines have already logged their own message before
                        // rethrowing, so a failure usually appears twice.
                        logger.WriteLog(
                            $"OXPS -> {format} failed: {ex}",
                            83,
                            "Convert");
                    }
                }
                finally
                {
                    // Runs after every format, whether it succeeded or failed. It lets the
                    // collector reclaim the previous pipeline's Aspose objects before the next
                    // pipeline loads the document again.
                    CleanupMemory(logger);
                }
            }
        }

        /// <summary>
        /// Maps one normalised format name to its pipeline. The name must already be upper-case, as
        /// NormalizeFormat produces it, because the case labels compare exactly. Unknown names
        /// reach the default case and throw, and Convert logs that exception.
        /// </summary>
        private static void ConvertSingle(
            string oxpsPath,
            string format,
            string outputFolder,
            ToolVersion toolVersion,
            LogGenerator logger,
            int fileSize)
        {
            // This sanitised base name is used by every pipeline below except EPUB and HTML, which
            // take the raw name from the path instead.
            string fileName = GetSafeFileNameFromOxps(oxpsPath);

            switch (format)
            {
                case "PDF":
                    // The path is reserved before the branch. The first branch writes to it
                    // directly. ConvertOxpsToPdf computes its own path the same way; since nothing
                    // has been written yet, it arrives at the same name.
                    string pdfPath = GetUniqueOutputPath(outputFolder, fileName, "pdf");

                    // fileSize is compared with 50 exactly as the caller passed it. At or below
                    // 50, the whole document is saved in one Aspose.Page call. Above 50,
                    // ConvertOxpsToPdf decides by page count between a single save and 50-page
                    // batches.
                    if (fileSize <= 50)
                    {
                        using (var xpsDocument = new XpsDocument(oxpsPath))
                        {
                            // Default PdfSaveOptions are used here, so no extra font folders or
                            // compression settings are set, unlike the options built in
                            // ConvertOxpsToPdf.
                            var pdfOptions = new PdfSaveOptions();
                            xpsDocument.SaveAsPdf(pdfPath, pdfOptions);
                        }

                        // On this branch only ToolVersion.Demo is watermarked. The saved PDF is
                        // reopened with Aspose.Pdf, stamped with the configured tool name and
                        // saved over the same path.
                        if (toolVersion == ToolVersion.Demo)
                        {
                            using var pdfDocument = new Document(pdfPath);
                            PDFConverter.AddPdfWatermark(pdfDocument, toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
                            pdfDocument.Save(pdfPath);
                        }
                    }
                    else
                    {
                        // This is the branch for larger sizes. ConvertOxpsToPdf validates the
                        // source again, watermarks both Demo and Demo_No_Print output, and deletes
                        // its output file if any step fails.
                        ConvertOxpsToPdf(
                            oxpsPath,
                            outputFolder,
                            fileName,
                            logger,
                            toolVersion,
                            ApplicationConfig.GetObject.GetToolObject().GetToolName());
                    }
                    break;

                // All nine Word-family and text-like targets share one batched pipeline. The
                // format string later decides both the output extension and the Aspose.Words
                // SaveFormat.
                case "DOCX":
                case "DOC":
                case "DOCM":
                case "DOT":
                case "DOTM":
                case "DOTX":
                case "RTF":
                case "TXT":
                case "SVG":
                    ConvertOxpsToWordFormat(
                        oxpsPath,
                        outputFolder,
                        fileName,
                        format,
                        logger,
                        toolVersion);
                    break;

                case "XLSX":
                    // There is no page batching for Excel: the whole document is loaded through
                    // Aspose.Pdf at once.
                    ConvertOxpsToExcel(
                        oxpsPath,
                        outputFolder,
                        fileName,
                        logger);
                    break;

                case "PPTX":
                    // The bool selects legacy .ppt output. Both PPTX and PPT are first built as
                    // PPTX batches and merged.
                    ConvertOxpsToPowerPoint(
                        oxpsPath,
                        outputFolder,
                        fileName,
                        false,
                        logger,
                        toolVersion,
                        ApplicationConfig.GetObject.GetToolObject().GetToolName());
                    break;

                case "PPT":
                    ConvertOxpsToPowerPoint(
                        oxpsPath,
                        outputFolder,
                        fileName,
                        true,
                        logger,
                        toolVersion,
                        ApplicationConfig.GetObject.GetToolObject().GetToolName());
                    break;

                case "EPUB":
                    // Unlike the other cases, this base name does not go through GetSafeFileName;
                    // it is only the path's file name without its extension.
                    string epubFile = Path.GetFileNameWithoutExtension(oxpsPath);
                    // Delegates to XPSConverter's XPS routine and passes the OXPS path unchanged,
                    // together with the tool version and the configured tool name for
                    // watermarking.
                    XPSConverter.ConvertXpsToEpub(oxpsPath, outputFolder, epubFile, logger,
                        toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName());
                    break;

                case "PDF (OCR)":
                    // This path takes no toolVersion, so no watermark is applied. With needsOcr
                    // set to true, the OCR pass always runs after conversion.
                    ConvertOxpsToPdfOptimized(
                        oxpsPath,
                        outputFolder,
                        fileName,
                        logger,
                        needsOcr: true);

                    
                    break;


                case "HTML":
                    // As with EPUB, the base name is not sanitised before it goes to XPSConverter.
                    string htmlFile = Path.GetFileNameWithoutExtension(oxpsPath);
                    XPSConverter.ConvertXpsToHtml(oxpsPath, outputFolder, htmlFile, logger,
                        toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName());
                    break;

                case "PNG":
                case "JPG":
                case "JPEG":
                case "BMP":
                case "GIF":
                case "TIF":
                case "TIFF":
                    // Each page becomes its own image file inside a new folder created for this
                    // document.
                    ConvertOxpsToImage(
                        oxpsPath,
                        outputFolder,
                        fileName,
                        format,
                        toolVersion,
                        logger);


                    break;

                default:
                    // Thrown back to Convert, which logs it and continues with the next format.
                    throw new NotSupportedException(
                        "OXPS to '" + format + "' is not supported.");
            }
        }

        /// <summary>
        /// Example: " .Docx " is trimmed to ".Docx", loses its leading dot and becomes "DOCX". Only
        /// leading dots are stripped, so "pdf." becomes "PDF." and is later rejected as
        /// unsupported.
        /// </summary>
        private static string NormalizeFormat(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                throw new ArgumentException("Target format cannot be empty.");
            }

            return format.Trim().TrimStart('.').ToUpperInvariant();
        }

        /// <summary>
        /// Converts OXPS to PDF using Aspose.Page.
        /// Documents with more than 50 pages are converted in batches of 50 pages
        /// and merged afterwards.
        /// </summary>
        private static void ConvertOxpsToPdf(
      string oxpsPath,
      string outputFolder,
      string fileName,
      LogGenerator logger,
      ToolVersion toolVersion,
      string watermarkText)
        {
            // Throws FileNotFoundException, InvalidDataException or ArgumentException before any
            // output path is reserved.
            ValidateOxpsFile(oxpsPath);

            Directory.CreateDirectory(outputFolder);

            // Reserved before the try so that the outer finally can delete this path if the
            // conversion does not finish.
            string outputPdf = GetUniqueOutputPath(
                outputFolder,
                fileName,
                "pdf");

            // Set only after the final ValidateOutput succeeds. The outer finally reads it to
            // decide whether to remove a partial or empty PDF.
            bool completedSuccessfully = false;

            try
            {
                // LoadOxpsDocument registers the application's Fonts folder with Aspose.Pdf before
                // loading. The document then stays open for all batches, so the package is parsed
                // once on this path.
                using (XpsDocument oxpsDocument = LoadOxpsDocument(oxpsPath))
                {
                    // The page count comes from Aspose.Page here. The OCR path instead counts
                    // .fpage entries in the ZIP package.
                    int pageCount = oxpsDocument.TotalPageCount;

                    if (pageCount <= 0)
                    {
                        throw new InvalidOperationException(
                            "OXPS document contains no pages.");
                    }

                    // A new GUID-named folder under the temp path keeps concurrent conversions
                    // from sharing batch files. It is created even for the single-save branch, and
                    // the inner finally removes it either way.
                    string finalBatchFolder = Path.Combine(
                        Path.GetTempPath(),
                        $"oxps_pdf_{Guid.NewGuid():N}");

                    Directory.CreateDirectory(finalBatchFolder);

                    var pdfBatchFiles = new List<string>();

                    try
                    {
                        // If the document has 50 or fewer pages, convert it in one shot.
                        if (pageCount <= 50)
                        {
                            // BatchSize comes from the class constant. The font folders are only
                            // those that exist on disk, as returned by GetFontFolders.
                            PdfSaveOptions options = new PdfSaveOptions
                            {
                                BatchSize = OxpsConvBatchSize
                            };

                            options.AdditionalFontsFolders =
                                GetFontFolders();

                            // Flate text compression and automatic image compression are set on
                            // both branches, so single-save and batched output are encoded the
                            // same way.
                            options.TextCompression = PdfTextCompression.Flate;
                            options.ImageCompression = PdfImageCompression.Auto;

                            oxpsDocument.SaveAsPdf(outputPdf, options);

                            // Here both Demo and Demo_No_Print are watermarked: the saved PDF is
                            // reopened in Aspose.Pdf, stamped and saved over itself.
                            if (toolVersion == ToolVersion.Demo ||
                                toolVersion == ToolVersion.Demo_No_Print)
                            {
                                using (Document pdfDocument = new Document(outputPdf))
                                {
                                    PDFConverter.AddPdfWatermark(
                                        pdfDocument,
                                        toolVersion,
                                        watermarkText,
                                        logger);

                                    pdfDocument.Save(outputPdf);
                                }
                            }
                        }
                        else
                        {
                            // For large OXPS files: batching keeps memory reasonable.
                            for (
                                int startPage = 1;
                                startPage <= pageCount;
                                startPage += 50)
                            {
                                // Each range is inclusive and holds at most 50 pages. For 120
                                // pages the loop yields 1-50, 51-100 and 101-120, with the last
                                // range capped by Math.Min.
                                int endPage = Math.Min(
                                    startPage + 50 - 1,
                                    pageCount);

                                // Zero-padded numbers give names such as
                                // batch_00000051_00000100.pdf. The merge itself follows list
                                // order, not file name order.
                                string pdfBatchPath = Path.Combine(
                                    finalBatchFolder,
                                    $"batch_{startPage:D8}_{endPage:D8}.pdf");

                                // PageNumbers are 1-based and inclusive: Range(51, 50) yields the
                                // pages 51 through 100.
                                int[] pageNumbers = Enumerable
                                    .Range(
                                        startPage,
                                        endPage - startPage + 1)
                                    .ToArray();

                                PdfSaveOptions batchOptions =
                                    new PdfSaveOptions
                                    {
                                        BatchSize = OxpsConvBatchSize,
                                        PageNumbers = pageNumbers
                                    };

                                batchOptions.AdditionalFontsFolders =
                                    GetFontFolders();

                                batchOptions.TextCompression =
                                    PdfTextCompression.Flate;

                                batchOptions.ImageCompression =
                                    PdfImageCompression.Auto;

                                // Each batch is saved from the same open XpsDocument, with only
                                // its own page numbers selected.
                                oxpsDocument.SaveAsPdf(
                                    pdfBatchPath,
                                    batchOptions);

                                // Fails fast on a missing or empty batch, so the merge never runs
                                // with a gap in the page sequence.
                                ValidateOutput(
                                    pdfBatchPath,
                                    $"PDF batch {startPage}-{endPage}");

                                if (toolVersion == ToolVersion.Demo ||
                                    toolVersion == ToolVersion.Demo_No_Print)
                                {
                                    // Watermarking each batch before the merge means the merged
                                    // file needs no second pass over the whole document.
                                    logger.WriteLog(
                                        $"Applying watermark to PDF batch {startPage}-{endPage}",
                                        450,
                                        "ConvertOxpsToPdf");

                                    using (Document pdfDocument =
                                        new Document(pdfBatchPath))
                                    {
                                        PDFConverter.AddPdfWatermark(
                                            pdfDocument,
                                            toolVersion,
                                            watermarkText,
                                            logger);

                                        pdfDocument.Save(pdfBatchPath);
                                    }
                                }

                                // A batch is added only after validation and watermarking, so the
                                // list order matches page order for the merge.
                                pdfBatchFiles.Add(
                                    pdfBatchPath);
                            }

                            // Concatenates the batches in list order directly into the final
                            // output path.
                            MergePdfFiles(
                                pdfBatchFiles,
                                outputPdf,
                                logger);
                        }
                    }
                    finally
                    {
                        // Runs whether or not the branch succeeded, removing all batch PDFs. A
                        // failure to delete is only logged.
                        DeleteDirectorySafe(
                            finalBatchFolder,
                            logger);
                    }
                }

                // This final check covers both branches. An exception here still leaves
                // completedSuccessfully false, so the outer finally deletes the file.
                ValidateOutput(
                    outputPdf,
                    "PDF");

                completedSuccessfully = true;
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"OXPS -> PDF failed: {ex}",
                    495,
                    "ConvertOxpsToPdf");

                // Rethrown after logging. Convert's catch logs it again and moves on to the next
                // format.
                throw;
            }
            finally
            {
                if (!completedSuccessfully)
                {
                    // Removes whatever was written to the reserved path. Batch files are handled
                    // separately by the inner finally.
                    DeleteFileSafe(outputPdf, logger);
                }

                CleanupMemory(logger);
            }
        }

        /// <summary>
        /// Concatenates PDFs, in the order given, into outputPath using Aspose.Pdf's PdfFileEditor.
        /// Paths that no longer exist are skipped without a message, so the merge can succeed with
        /// fewer parts than were listed. TryConvertOxpsToPdfInBatches compares the merged page
        /// count afterwards for this reason.
        /// </summary>
        private static void MergePdfFiles(
            List<string> pdfFiles,
            string outputPath,
            LogGenerator logger)
        {
            // A null or empty list and a list whose files are all gone raise different exceptions,
            // which tells the two cases apart in the log.
            if (pdfFiles == null ||
                pdfFiles.Count == 0)
            {
                throw new InvalidOperationException(
                    "No temporary PDF files exist.");
            }

            string[] existingFiles = pdfFiles
                .Where(File.Exists)
                .ToArray();

            if (existingFiles.Length == 0)
            {
                throw new FileNotFoundException(
                    "No temporary PDF files were found.");
            }

            PdfFileEditor editor =
                new PdfFileEditor();

            // Concatenate reports failure through its return value, so a false result is turned
            // into an exception here.
            bool success = editor.Concatenate(
                existingFiles,
                outputPath);

            if (!success)
            {
                throw new InvalidOperationException(
                    "PDF merge failed.");
            }

            ValidateOutput(
                outputPath,
                "Merged PDF");
        }

        /// <summary>
        /// The OCR PDF path: a batched conversion with a single-pass fallback, then an optional
        /// in-place OCR pass. It throws and deletes the output when the OCR pass fails or the
        /// final file is missing or empty.
        /// </summary>
        private static void ConvertOxpsToPdfOptimized(
            string oxpsPath,
            string outputFolder,
            string fileName,
            LogGenerator logger,
            bool needsOcr)
        {
            // Only existence is checked here. The .oxps extension and zero-length checks in
            // ValidateOxpsFile are not applied on this path.
            if (!File.Exists(oxpsPath))
                throw new FileNotFoundException("OXPS file not found: " + oxpsPath);

            Directory.CreateDirectory(outputFolder);
            // Reserved before the try so that the catch can delete it. Any OCR result is later
            // copied over this same path.
            string outputPdf = GetUniqueOutputPath(outputFolder, fileName, "pdf");

            // totalTimer covers the whole method. stageTimer is restarted before OCR, so each
            // logged timing covers a single stage.
            var totalTimer = Stopwatch.StartNew();
            var stageTimer = Stopwatch.StartNew();

            try
            {
                // Counts .fpage entries in the ZIP package. A file that cannot be opened as a ZIP
                // gives 0 instead of throwing.
                int pageCount = SafeCountOxpsPages(oxpsPath);
                logger.WriteLog($"OXPS document pages detected: {pageCount}", 593,
                    "ConvertOxpsToPdfOptimized");

                bool usedBatchConversion = false;

                // With OxpsConvBatchSize at 1, any document counted at two or more pages goes
                // through per-page batches. A count of 0 or 1 goes straight to the single-pass
                // conversion.
                if (pageCount > OxpsConvBatchSize)
                {
                    usedBatchConversion = TryConvertOxpsToPdfInBatches(
                        oxpsPath, outputPdf, pageCount, OxpsConvBatchSize, logger);

                    // A failed batch run has already logged its cause. The output is removed
                    // before the fallback writes to the same path.
                    if (!usedBatchConversion)
                        TryDelete(outputPdf);
                }

                if (!usedBatchConversion)
                {
                    logger.WriteLog(
                        "Using standard Aspose.Page OXPS conversion.", 617,
                        "ConvertOxpsToPdfOptimized");

                    // This is the fallback. If it also fails it throws, and the catch below
                    // deletes the output and rethrows.
                    ConvertOxpsToPdfInOnePass(oxpsPath, outputPdf, logger);
                }

                logger.WriteLog(
                    $"[Timing] OXPS Conversion: {stageTimer.ElapsedMilliseconds} ms", 628,
                    "ConvertOxpsToPdfOptimized");

                if (!needsOcr)
                {
                    logger.WriteLog(
                        "OCR not required, skipped.", 634,
                        "ConvertOxpsToPdfOptimized");
                }
                else
                {
                    // Restarted so that the OCR timing logged below excludes the conversion time.
                    stageTimer.Restart();

                    logger.WriteLog(
                        "Starting Aspose.OCR processing for OXPS output...",
                        641,
                        "ConvertOxpsToPdfOptimized");

                    try
                    {
                        // Replaces the PDF at outputPdf with the OCR result. If OCR fails, the
                        // plain conversion stays on disk until the outer catch deletes it.
                        RunAsposeOcrBatched(outputPdf, OxpsOcrBatchSize, logger);
                    }
                    catch (Exception ocrEx)
                    {
                        logger.WriteLog(
                            "Batched OCR failed (" + ocrEx.Message + ").",
                            653,
                            "ConvertOxpsToPdfOptimized");
                        // Rethrown, so an OCR failure ends the conversion instead of leaving the
                        // plain PDF as the result.
                        throw;
                    }

                    logger.WriteLog(
                        $"[Timing] OCR: {stageTimer.ElapsedMilliseconds} ms", 660,
                        "ConvertOxpsToPdfOptimized");
                }

                // Final check on whichever file is now at outputPdf: the plain conversion, or the
                // OCR copy that replaced it.
                if (!File.Exists(outputPdf) ||
                    new FileInfo(outputPdf).Length == 0)
                {
                    throw new Exception(
                        "Final OXPS to PDF output is missing or empty.");
                }

                logger.WriteLog(
                    $"OXPS to PDF completed successfully: {outputPdf} " +
                    $"[Total: {totalTimer.ElapsedMilliseconds} ms]",
                    672,
                    "ConvertOxpsToPdfOptimized");
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"ConvertOxpsToPdfOptimized failed: {ex}", 678,
                    "ConvertOxpsToPdfOptimized");

                // Deletes the output on any failure, including a failed OCR pass, so no partial
                // PDF is left in the output folder.
                TryDelete(outputPdf);
                throw;
            }
            finally
            {
                CleanupMemory(logger);
            }
        }

        /// <summary>
        /// An OXPS package is a ZIP archive that stores each page as a .fpage part. Counting those
        /// entries, case-insensitively, gives the page count without loading the document through
        /// Aspose. Any failure, such as a corrupt archive, returns 0, which makes the caller skip
        /// batching.
        /// </summary>
        private static int SafeCountOxpsPages(string oxpsPath)
        {
            try
            {
                using (var zip = System.IO.Compression.ZipFile.OpenRead(oxpsPath))
                    return zip.Entries.Count(e =>
                        e.FullName.EndsWith(
                            ".fpage",
                            StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// Renders the document in page ranges of batchSize, each from a freshly opened
        /// XpsDocument. It then merges the parts into outputPath and checks the merged page count
        /// against pageCount. It does not throw: any failure, including a count mismatch, is
        /// logged, the output is removed and false is returned so the caller can fall back. The
        /// work folder is removed in every case.
        /// </summary>
        private static bool TryConvertOxpsToPdfInBatches(
            string oxpsPath,
            string outputPath,
            int pageCount,
            int batchSize,
            LogGenerator logger)
        {
            string workFolder = Path.Combine(
                Path.GetTempPath(),
                "oxps_batch_" + Guid.NewGuid().ToString("N"));

            try
            {
                Directory.CreateDirectory(workFolder);

                var partFiles = new List<string>();
                var sw = new Stopwatch();

                logger.WriteLog(
                    "[OXPS Mem] Start: " + MemInfo(),
                    733,
                    "TryConvertOxpsToPdfInBatches");

                // start is 1-based. With batchSize 1 and 3 pages, the ranges are 1-1, 2-2 and 3-3;
                // with batchSize 4 and 10 pages, they are 1-4, 5-8 and 9-10.
                for (int start = 1; start <= pageCount; start += batchSize)
                {
                    int end = Math.Min(start + batchSize - 1, pageCount);
                    int[] pages = Enumerable.Range(start, end - start + 1).ToArray();

                    // Parts are named by their position in partFiles (part_0000.pdf,
                    // part_0001.pdf, and so on), so names follow the order in which pages were
                    // produced. D4 only pads; a count above 9999 still formats.
                    string partFile = Path.Combine(
                        workFolder,
                        $"part_{partFiles.Count:D4}.pdf");

                    sw.Restart();

                    // Opening and disposing the document for each batch keeps only one batch's
                    // Aspose.Page state alive at a time, at the cost of reparsing the package
                    // every time.
                    using (var xps = new XpsDocument(oxpsPath))
                        xps.SaveAsPdf(partFile, BuildPagePdfOptions(pages));

                    // An exception here lands in the catch below, which turns it into a false
                    // result.
                    if (!File.Exists(partFile) ||
                        new FileInfo(partFile).Length == 0)
                    {
                        throw new Exception(
                            $"OXPS batch {start}-{end} produced no output.");
                    }

                    partFiles.Add(partFile);

                    // Memory is sampled before and after the collection, so the log line shows how
                    // much each cleanup reclaimed.
                    string saveInfo = MemInfo();
                    CleanupMemory(logger);

                    logger.WriteLog(
                        $"[OXPS Batch] Pages {start}-{end}/{pageCount} " +
                        $"completed in {sw.ElapsedMilliseconds} ms | " +
                        $"After save: {saveInfo} | " +
                        $"After cleanup: {MemInfo()}",
                        776,
                        "TryConvertOxpsToPdfInBatches");
                }

                sw.Restart();

                MergePdfFiles(
                    partFiles,
                    outputPath,
                    logger);

                logger.WriteLog(
                    $"[OXPS Batch] Merge completed in {sw.ElapsedMilliseconds} ms | {MemInfo()}",
                    788,
                    "TryConvertOxpsToPdfInBatches");

                // The merged page count must equal the .fpage count. Because MergePdfFiles skips
                // missing parts, this is the check that catches a lost batch.
                using (var info = new PdfFileInfo(outputPath))
                {
                    if (info.NumberOfPages != pageCount)
                    {
                        throw new Exception(
                            $"OXPS page count mismatch. " +
                            $"Expected: {pageCount}, " +
                            $"Actual: {info.NumberOfPages}");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"OXPS batch conversion failed: {ex}",
                    812,
                    "TryConvertOxpsToPdfInBatches");

                // Removes any half-merged PDF before reporting failure, so the single-pass
                // fallback starts from an empty path.
                TryDelete(outputPath);
                return false;
            }
            finally
            {
                try
                {
                    // The temp folder is removed whether the method returns true or false. A
                    // failure to delete is logged and does not change the return value.
                    if (Directory.Exists(workFolder))
                        Directory.Delete(workFolder, true);
                }
                catch (Exception ex)
                {
                    logger.WriteLog(
                        "OXPS batch cleanup failed: " + ex.Message,
                        828,
                        "TryConvertOxpsToPdfInBatches");
                }
            }
        }

        /// <summary>
        /// Converts the whole document in one call and serves as the OCR path's fallback. Any
        /// failure, including an empty result, deletes the output and is rethrown wrapped in a new
        /// exception whose inner exception holds the original cause.
        /// </summary>
        private static void ConvertOxpsToPdfInOnePass(
            string oxpsPath,
            string outputPath,
            LogGenerator logger)
        {
            try
            {
                logger.WriteLog(
                    "Starting full OXPS conversion using Aspose.Page...",
                    844,
                    "ConvertOxpsToPdfInOnePass");

                // Without a pages argument, BuildPagePdfOptions leaves PageNumbers unset, so all
                // pages are written.
                using (var xps = new XpsDocument(oxpsPath))
                    xps.SaveAsPdf(outputPath, BuildPagePdfOptions());

                if (!File.Exists(outputPath) ||
                    new FileInfo(outputPath).Length == 0)
                {
                    throw new Exception(
                        "Aspose.Page generated an empty PDF.");
                }

                logger.WriteLog(
                    "Full OXPS conversion completed successfully.",
                    864,
                    "ConvertOxpsToPdfInOnePass");
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"Aspose.Page OXPS conversion failed: {ex}",
                    869,
                    "ConvertOxpsToPdfInOnePass");

                TryDelete(outputPath);

                throw new Exception(
                    "All Aspose OXPS to PDF conversion methods failed.",
                    ex);
            }
        }

        /// <summary>
        /// Builds the options shared by the OCR path's conversions. The two font folders are listed
        /// as given, without the existence check GetFontFolders performs for the other PDF paths. A
        /// null page array leaves page selection at the library's default; otherwise only the
        /// listed 1-based pages are written.
        /// </summary>
        private static PdfSaveOptions BuildPagePdfOptions(int[] pages = null)
        {
            PdfSaveOptions options = new PdfSaveOptions
            {
                BatchSize = OxpsConvBatchSize,
                AdditionalFontsFolders = new[]
                {
                    @"C:\Windows\Fonts",
                    Path.Combine(AppContext.BaseDirectory, "Fonts")
                },
                TextCompression = PdfTextCompression.Flate,
                ImageCompression = PdfImageCompression.Auto
            };

            if (pages != null) options.PageNumbers = pages;

            return options;
        }

        /// <summary>
        /// 1048576 is 1024 × 1024, so each figure is whole megabytes with the remainder dropped: a
        /// working set of 3,000,000 bytes shows as 2 MB. GetTotalMemory(false) reads the managed
        /// heap size without forcing a collection.
        /// </summary>
        private static string MemInfo()
        {
            using (var p = System.Diagnostics.Process.GetCurrentProcess())
                return $"WS={p.WorkingSet64 / 1048576} MB, " +
                       $"Private={p.PrivateMemorySize64 / 1048576} MB, " +
                       $"GC={GC.GetTotalMemory(false) / 1048576} MB";
        }

        /// <summary>
        /// Unlike DeleteFileSafe, it logs nothing; any deletion error is discarded.
        /// </summary>
        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); }
            catch { }
        }

        /// <summary>
        /// Recognises the PDF at pdfPath with Aspose.OCR in batches of batchSize pages and saves
        /// each batch's results as a PDF part. It then joins the parts and copies the result over
        /// pdfPath. A PDF with no pages returns early and leaves the file untouched. Recognition
        /// and save errors propagate to the caller; only removal of the temp folder swallows
        /// errors.
        /// </summary>
        private static void RunAsposeOcrBatched(
            string pdfPath,
            int batchSize,
            LogGenerator logger)
        {
            int total;

            using (PdfFileInfo info = new PdfFileInfo(pdfPath))
            {
                // The page count is read and the file info disposed before OCR starts, so pdfPath
                // is not held open when it is overwritten at the end.
                total = info.NumberOfPages;
            }

            if (total == 0)
                return;

            string tempFolder = Path.Combine(
                Path.GetTempPath(),
                "oxps_ocr_" + Guid.NewGuid().ToString("N"));

            try
            {
                Directory.CreateDirectory(tempFolder);

                AsposeOcr ocr = new AsposeOcr();

                // Recognition is in English. ThreadsCount is half the processor count, capped at 4
                // and raised to at least 1: 8 cores give 4, 6 give 3, and 1 core gives 0, which
                // becomes 1.
                RecognitionSettings settings = new RecognitionSettings
                {
                    Language = Language.Eng,
                    ThreadsCount = Math.Max(
                        1,
                        Math.Min(4, Environment.ProcessorCount / 2))
                };

                List<string> outputParts = new List<string>();

                for (
                    int offset = 0;
                    offset < total;
                    offset += batchSize)
                {
                    // The last batch shrinks to the pages left: 7 pages with batchSize 3 give
                    // batches of 3, 3 and 1 at offsets 0, 3 and 6.
                    int pagesToProcess =
                        Math.Min(batchSize, total - offset);

                    string partPath = Path.Combine(
                        tempFolder,
                        $"ocr_{outputParts.Count:D4}.pdf");

                    // Each batch gets its own OcrInput, reading a window of pagesToProcess pages
                    // starting at offset, so only that window is recognised in this call.
                    OcrInput input = new OcrInput(InputType.PDF);

                    input.Add(
                        pdfPath,
                        offset,
                        pagesToProcess);

                    var results = ocr.Recognize(input, settings);

                    // Writes all recognition results of this batch into one PDF part.
                    AsposeOcr.SaveMultipageDocument(
                        partPath,
                        Aspose.OCR.SaveFormat.Pdf,
                        results);

                    // Clearing these references before CleanupMemory lets the collector reclaim
                    // this batch's recognition results before the next batch starts.
                    results = null;
                    input = null;

                    outputParts.Add(partPath);

                    CleanupMemory(logger);
                }

                string mergedPath = Path.Combine(
                    tempFolder,
                    "merged.pdf");

                // A single part is copied instead of concatenated, so a one-page document needs no
                // PdfFileEditor.
                if (outputParts.Count == 1)
                {
                    File.Copy(
                        outputParts[0],
                        mergedPath,
                        true);
                }
                else
                {
                    PdfFileEditor editor =
                        new PdfFileEditor();

                    editor.Concatenate(
                        outputParts.ToArray(),
                        mergedPath);
                }

                // Overwrites the converted PDF in place, so the caller finds one file at the same
                // path, now holding the OCR output.
                File.Copy(
                    mergedPath,
                    pdfPath,
                    true);

                logger.WriteLog(
                    "Aspose OCR completed successfully.",
                    1003,
                    "RunAsposeOcrBatched");
            }
            finally
            {
                try
                {
                    // Temp cleanup errors are swallowed, so a locked temp file cannot replace the
                    // result or an exception already on its way out.
                    if (Directory.Exists(tempFolder))
                        Directory.Delete(
                            tempFolder,
                            true);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Converts one controlled batch of OXPS pages into a temporary PDF.
        /// This method prevents the entire OXPS document from remaining
        /// in Aspose.Page/Aspose.PDF memory at the same time.
        /// </summary>
        private static void ConvertOxpsBatchToPdf(
            string oxpsPath,
            string outputPdfPath,
            int startPage,
            int endPage,
            LogGenerator logger)
        {
            // Every batch revalidates the source, so a file removed mid-conversion fails at the
            // next batch with FileNotFoundException.
            ValidateOxpsFile(oxpsPath);

            // startPage is 1-based. endPage may equal startPage for a single-page batch but may
            // not come before it.
            if (startPage <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(startPage));
            }

            if (endPage < startPage)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(endPage));
            }

            bool success = false;

            try
            {
                // The count is end minus start plus one: pages 33 to 64 give 32 numbers.
                int[] pageNumbers = Enumerable
                    .Range(
                        startPage,
                        (endPage - startPage) + 1)
                    .ToArray();

                // A new XpsDocument for each batch keeps no document state between batches.
                using (XpsDocument xpsDocument =
                    new XpsDocument(oxpsPath))
                {
                    PdfSaveOptions options =
                        new PdfSaveOptions
                        {
                            BatchSize = OxpsConvBatchSize,
                            PageNumbers = pageNumbers
                        };

                    options.AdditionalFontsFolders =
                        GetFontFolders();

                    options.TextCompression =
                        PdfTextCompression.Flate;

                    options.ImageCompression =
                        PdfImageCompression.Auto;

                    xpsDocument.SaveAsPdf(
                        outputPdfPath,
                        options);
                }

                ValidateOutput(
                    outputPdfPath,
                    $"PDF batch {startPage}-{endPage}");

                success = true;
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"[OXPS->PDF] Batch {startPage}-{endPage} failed: {ex}",
                    1096,
                    "ConvertOxpsBatchToPdf");

                throw;
            }
            finally
            {
                CleanupMemory(logger);

                // Partial output is removed on failure; the exception still propagates through the
                // rethrow above.
                if (!success)
                {
                    DeleteFileSafe(
                        outputPdfPath,
                        logger);
                }
            }
        }

        /// <summary>
        /// Converts OXPS to a Word-family format using controlled page batches.
        /// Each batch is converted to PDF, then converted into a Word document
        /// to reduce RAM usage.
        /// </summary>
        private static void ConvertOxpsToWordFormat(
      string oxpsPath,
      string outputFolder,
      string fileName,
      string format,
      LogGenerator logger,
      ToolVersion toolversion)
        {
            ValidateOxpsFile(oxpsPath);

            // The normalised format doubles as the file extension, so TXT writes .txt and SVG
            // writes .svg through this same pipeline.
            string extension = format.ToLowerInvariant();

            Directory.CreateDirectory(outputFolder);

            string outputPath = GetUniqueOutputPath(
                outputFolder,
                fileName,
                extension);

            bool success = false;
            // Stays null until the folder name is built, so the finally can tell whether there is
            // a folder to remove.
            string tempFolder = null;

            try
            {
                tempFolder = Path.Combine(
       Path.GetTempPath(),
       $"oxps_word_{Guid.NewGuid():N}");

                Directory.CreateDirectory(tempFolder);

                int pageCount;

                // The document is opened only to read the page count and is closed before the
                // batches, each of which reopens it.
                using (XpsDocument doc = new XpsDocument(oxpsPath))
                {
                    pageCount = doc.TotalPageCount;
                }

                if (pageCount <= 0)
                {
                    throw new InvalidOperationException(
                        "OXPS document contains no pages.");
                }

                List<string> tempFiles = new List<string>();

                try
                {
                    // 32 pages per batch: 70 pages give 1-32, 33-64 and 65-70.
                    const int batchSize = 32;

                    for (
                        int start = 1;
                        start <= pageCount;
                        start += batchSize)
                    {
                        int end = Math.Min(
                            start + batchSize - 1,
                            pageCount);

                        // The PDF and DOCX of one batch share a base name, for example
                        // batch_00000033_00000064.pdf and batch_00000033_00000064.docx.
                        string oxpsBatchPdf = Path.Combine(
                            tempFolder,
                            $"batch_{start:D8}_{end:D8}.pdf");

                        string wordBatch = Path.Combine(
                            tempFolder,
                            $"batch_{start:D8}_{end:D8}.docx");

                        ConvertOxpsBatchToPdf(
                            oxpsPath,
                            oxpsBatchPdf,
                            start,
                            end,
                            logger);

                        // Memory is logged after each stage, so the log shows which stage of which
                        // batch used the most memory.
                        LogMemory(
                            $"After OXPS->PDF {start}-{end}",
                            logger);

                        CleanupMemory(logger);

                        // Every batch becomes DOCX whatever the final target. The conversion to
                        // the requested format happens once, when MergeWordDocuments saves.
                        ConvertPdfBatchToDocx(
                            oxpsBatchPdf,
                            wordBatch,
                            logger);

                        LogMemory(
                            $"After PDF->DOCX {start}-{end}",
                            logger);

                        CleanupMemory(logger);

                        // The batch PDF is deleted as soon as its DOCX exists, so at most one
                        // intermediate PDF sits in the temp folder at any time.
                        DeleteFileSafe(
                            oxpsBatchPdf,
                            logger);

                        // Kept in page order for MergeWordDocuments.
                        tempFiles.Add(wordBatch);

                        LogMemory(
                            $"Batch completed {start}-{end}",
                            logger);

                        CleanupMemory(logger);
                    }

                    // Merges all DOCX batches and saves the result once, at outputPath, in the
                    // requested format.
                    MergeWordDocuments(
                        tempFiles,
                        outputPath,
                        format,
                        logger);

                    if (toolversion == ToolVersion.Demo ||
                        toolversion == ToolVersion.Demo_No_Print)
                    {
                        // The saved file is reopened, watermarked with the configured tool name,
                        // and saved over itself. Save with only a path leaves Aspose.Words to
                        // choose the format from the file extension.
                        Aspose.Words.Document wordDocument = new Aspose.Words.Document(outputPath);

                        WordConverter.AddWordWatermark(
                            wordDocument,
                            ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                            logger);

                        wordDocument.Save(outputPath);
                    }

                    // Checked after any watermark pass, so the file on disk at this point is the
                    // final one.
                    ValidateOutput(
                        outputPath,
                        format);

                    success = true;

                    LogMemory(
                        "OXPS -> WORD SUCCESS",
                        logger);
                }
                finally
                {
                    // Intermediate DOCX files are deleted whether or not the merge succeeded. The
                    // temp folder itself is removed by the outer finally.
                    foreach (string tempFile in tempFiles)
                    {
                        DeleteFileSafe(
                            tempFile,
                            logger);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"OXPS -> {format} failed: {ex}",
                    1302,
                    "ConvertOxpsToWordFormat");

                throw;
            }
            finally
            {
                if (!success)
                {
                    // On failure the final output is deleted, so no partly merged Word file
                    // remains.
                    DeleteFileSafe(
                        outputPath,
                        logger);
                }

                if (!string.IsNullOrWhiteSpace(
    tempFolder))
                {
                    DeleteDirectorySafe(
                        tempFolder,
                        logger);
                }

                CleanupMemory(logger);

                LogMemory(
                    "OXPS -> WORD END",
                    logger);
            }
        }

        /// <summary>
        /// Merges intermediate Word documents into the final Word file.
        /// All SaveFormat enum types exist inside Aspose.Words.
        /// </summary>
        private static void MergeWordDocuments(
            List<string> docxFiles,
            string outputPath,
            string format,
            LogGenerator logger)
        {
            if (docxFiles == null ||
                docxFiles.Count == 0)
            {
                throw new InvalidOperationException(
                    "No DOCX batch files exist.");
            }

            // Missing batch files are dropped silently here, so the merged document can hold fewer
            // batches than were listed.
            string[] existingFiles = docxFiles
                .Where(File.Exists)
                .ToArray();

            if (existingFiles.Length == 0)
            {
                throw new FileNotFoundException(
                    "No DOCX batch files were found.");
            }

            Aspose.Words.Document finalDocument = null;

            try
            {
                for (
                    int index = 0;
                    index < existingFiles.Length;
                    index++)
                {
                    string file = existingFiles[index];

                    logger.WriteLog(
                        $"[WORD MERGE] Loading " +
                        $"batch {index + 1}/{existingFiles.Length}",
                        1369,
                        "MergeWordDocuments");

                    // Each batch is loaded only when its turn comes, so at most the growing final
                    // document and one batch are in memory at once.
                    Aspose.Words.Document batchDoc = new Aspose.Words.Document(file);

                    LogMemory(
                        $"WORD batch {index + 1} loaded",
                        logger);

                    // The first loaded batch becomes the merge target itself instead of being
                    // copied.
                    if (finalDocument == null)
                    {
                        finalDocument = batchDoc;
                    }
                    else
                    {
                        // Later batches are appended after the existing content with their own
                        // formatting kept.
                        finalDocument.AppendDocument(
                            batchDoc,
                            ImportFormatMode.KeepSourceFormatting);
                    }

                    LogMemory(
                        $"WORD batch {index + 1} appended",
                        logger);

                    CleanupMemory(logger);
                }

                if (finalDocument == null)
                {
                    throw new InvalidOperationException(
                        "Word merge produced no document.");
                }

                // The format is resolved before saving, so an unsupported format throws before any
                // file is written.
                SaveFormat saveFormat =
                    GetWordSaveFormat(format);

                logger.WriteLog(
                    "[WORD MERGE] Saving final document.",
                    1412,
                    "MergeWordDocuments");

                finalDocument.Save(
                    outputPath,
                    saveFormat);

                ValidateOutput(
                    outputPath,
                    format);

                logger.WriteLog(
                    "[WORD MERGE] Completed.",
                    1423,
                    "MergeWordDocuments");
            }
            finally
            {
                // Clears the only reference to the merged document so the collection that follows
                // can reclaim it.
                finalDocument = null;

                CleanupMemory(logger);
            }
        }

        /// <summary>
        /// Converts a single temporary PDF batch into a temporary DOCX batch.
        /// This method never touches the final output file.
        /// </summary>
        private static void ConvertPdfBatchToDocx(
            string pdfPath,
            string docxPath,
            LogGenerator logger)
        {
            if (!File.Exists(pdfPath))
            {
                throw new FileNotFoundException(
                    "Temporary PDF batch not found.",
                    pdfPath);
            }

            bool success = false;

            try
            {
                // DOCX output, written in batches of 5 pages within the library, with Textbox
                // recognition mode and glyph caching off.
                DocSaveOptions options =
                    new DocSaveOptions
                    {
                        Format = DocSaveOptions.DocFormat.DocX,

                        // Small batches keep memory pressure low.
                        BatchSize = 5
                    };

                options.CacheGlyphs = false;

                options.Mode = DocSaveOptions.RecognitionMode.Textbox;

                using (Document pdfDocument =
                    new Document(pdfPath))
                {
                    LogMemory(
                        "PDF batch loaded",
                        logger);

                    // The PDF is disposed right after this save, before the output is validated.
                    pdfDocument.Save(
                        docxPath,
                        options);

                    LogMemory(
                        "PDF batch converted to DOCX",
                        logger);
                }

                ValidateOutput(
                    docxPath,
                    "DOCX batch");

                success = true;
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"[PDF->DOCX] Failed: {ex}",
                    1496,
                    "ConvertPdfBatchToDocx");

                throw;
            }
            finally
            {
                CleanupMemory(logger);

                // A partial DOCX is removed so the caller's merge never picks up a broken batch.
                if (!success)
                {
                    DeleteFileSafe(
                        docxPath,
                        logger);
                }
            }
        }

        /// <summary>
        /// Builds DocSaveOptions with Textbox recognition, bullet recognition on, fonts not
        /// re-saved and multithreading off. The format argument is trimmed, stripped of a leading
        /// dot and lower-cased, with null tolerated.
        /// </summary>
        private static DocSaveOptions CreateDocSaveOptions(
            string format)
        {
            string extension =
                format?.Trim().TrimStart('.').ToLowerInvariant();

            DocSaveOptions options =
                new DocSaveOptions
                {
                    Mode = DocSaveOptions.RecognitionMode.Textbox,

                    CacheGlyphs = false,

                    // Keep heading and list structures.
                    RecognizeBullets = true,

                    // Do not re-save fonts into the Word document.
                    ReSaveFonts = false,

                    // RAM-heavy, so keep disabled.
                    IsMultiThreading = false
                };

            if (extension == "docx")
            {
                options.Format =
                    DocSaveOptions.DocFormat.DocX;
            }
            else
            {
                options.Format =
                    DocSaveOptions.DocFormat.DocX;
            }

            return options;
        }

        /// <summary>
        /// Converts the requested Word extension into the correct Aspose.Words SaveFormat.
        /// </summary>
        private static SaveFormat GetWordSaveFormat(string format)
        {
            // Matching ignores case: "dotm" and "DOTM" both return SaveFormat.Dotm. TXT maps to
            // Text and SVG to Svg, so the same merged Aspose.Words document can be written in any
            // of these.
            switch (format.ToUpperInvariant())
            {
                case "DOC":
                    return SaveFormat.Doc;

                case "DOCM":
                    return SaveFormat.Docm;

                case "DOT":
                    return SaveFormat.Dot;

                case "DOTM":
                    return SaveFormat.Dotm;

                case "DOTX":
                    return SaveFormat.Dotx;

                case "RTF":
                    return SaveFormat.Rtf;

                case "TXT":
                    return SaveFormat.Text;

                case "SVG":
                    return SaveFormat.Svg;

                case "DOCX":
                    return SaveFormat.Docx;

                default:
                    // Reached only for names outside the nine Word-family labels in ConvertSingle,
                    // or when a caller passes another name.
                    throw new NotSupportedException(
                        "Word format '" + format + "' is not supported.");
            }
        }

        /// <summary>
        /// Logs the same three figures as MemInfo, divided in two steps of 1024, as one line tagged
        /// with the stage. Any failure, including one from the logger, is swallowed so diagnostics
        /// cannot break a conversion.
        /// </summary>
        private static void LogMemory(
       string stage,
       LogGenerator logger)
        {
            try
            {
                using (Process process =
                    Process.GetCurrentProcess())
                {
                    long workingSetMb =
                        process.WorkingSet64 / 1024 / 1024;

                    long privateMb =
                        process.PrivateMemorySize64 / 1024 / 1024;

                    long managedMb =
                        GC.GetTotalMemory(false) / 1024 / 1024;

                    logger.WriteLog(
                        $"MEMORY | {stage} | " +
                        $"WorkingSet={workingSetMb} MB | " +
                        $"PrivateMemory={privateMb} MB | " +
                        $"Managed={managedMb} MB",
                        1641,
                        "LogMemory");
                }
            }
            catch
            {
                // Ignore diagnostics failures.
            }
        }
        /// <summary>
        /// OXPS -> XLSX conversion.
        /// </summary>
        private static void ConvertOxpsToExcel(
            string oxpsPath,
            string outputFolder,
            string fileName,
            LogGenerator logger)
        {
            ValidateOxpsFile(oxpsPath);

            // GetUniqueOutputPath also creates the output folder, which this method does not do
            // itself.
            string outputXlsx = GetUniqueOutputPath(
                outputFolder,
                fileName,
                "xlsx");

            bool success = false;

            try
            {
                // The whole document is loaded at once through Aspose.Pdf's XPS loader; there is
                // no page batching here.
                using (Document oxpsAsPdf = LoadOxpsAsPdf(oxpsPath))
                {
                    // XLSX output, with worksheet minimisation, the leading blank column and
                    // uniform worksheets all turned off.
                    ExcelSaveOptions options = new ExcelSaveOptions
                    {
                        Format = ExcelSaveOptions.ExcelFormat.XLSX,

                        MinimizeTheNumberOfWorksheets = false,
                        InsertBlankColumnAtFirst = false,
                        UniformWorksheets = false
                    };

                    oxpsAsPdf.Save(
                        outputXlsx,
                        options);
                }

                ValidateOutput(
                    outputXlsx,
                    "XLSX");

                success = true;
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"OXPS -> XLSX failed: {ex}",
                    1718,
                    "ConvertOxpsToExcel");

                throw;
            }
            finally
            {
                // A partial XLSX is removed when loading, saving or validation fails.
                if (!success)
                {
                    DeleteFileSafe(
                        outputXlsx,
                        logger);
                }

                CleanupMemory(logger);
            }
        }

        /// <summary>
        /// Converts OXPS to PPT/PPTX using controlled page batches.
        /// Each OXPS batch is converted to PDF, then converted into PPTX.
        /// This avoids loading the entire OXPS document into memory at once.
        /// </summary>
        private static void ConvertOxpsToPowerPoint(
    string oxpsPath,
    string outputFolder,
    string fileName,
    bool legacyPpt,
    LogGenerator logger,
    ToolVersion toolversion,
    string watermark)
        {
            ValidateOxpsFile(oxpsPath);

            Directory.CreateDirectory(outputFolder);

            // The output extension comes from the legacy flag, so PPT and PPTX targets get
            // distinct file names in the same folder.
            string extension = legacyPpt
                ? "ppt"
                : "pptx";

            string outputPath = GetUniqueOutputPath(
                outputFolder,
                fileName,
                extension);

            bool success = false;
            string tempFolder = null;

            try
            {
                LogMemory(
                    "OXPS -> POWERPOINT START",
                    logger);

                tempFolder = Path.Combine(
                  Path.GetTempPath(),
                  $"oxps_ppt_{Guid.NewGuid():N}");

                Directory.CreateDirectory(tempFolder);

                int pageCount;

                // Opened only to read the page count; each batch reopens the document in
                // ConvertOxpsBatchToPdf.
                using (XpsDocument document = new XpsDocument(oxpsPath))
                {
                    pageCount = document.TotalPageCount;
                }

                if (pageCount <= 0)
                {
                    throw new InvalidOperationException(
                        "OXPS document contains no pages." );
                }

                List<string> tempFiles = new List<string>();

                try
                {
                    // 10 pages per batch: 25 pages give 1-10, 11-20 and 21-25.
                    const int batchSize = 10;

                    for (
                        int start = 1;
                        start <= pageCount;
                        start += batchSize)
                    {
                        int end = Math.Min(
                            start + batchSize - 1,
                            pageCount);

                        LogMemory(
                            $"Before batch {start}-{end}",
                            logger);

                        string pdfBatch = Path.Combine(
                            tempFolder,
                            $"batch_{start:D8}_{end:D8}.pdf");

                        // The batch is always PPTX, even for a .ppt target. Conversion to PPT
                        // happens once, after the merge.
                        string pptBatch = Path.Combine(
                            tempFolder,
                            $"batch_{start:D8}_{end:D8}.pptx");

                        // The inner catch removes this batch's two files before rethrowing.
                        // Earlier batches are removed by the finally that walks tempFiles.
                        try
                        {
                            ConvertOxpsBatchToPdf(
                                oxpsPath,
                                pdfBatch,
                                start,
                                end,
                                logger);

                            ValidateOutput(
                                pdfBatch,
                                $"PDF batch {start}-{end}");

                            LogMemory(
                                $"After OXPS->PDF {start}-{end}",
                                logger);

                            CleanupMemory(logger);

                            // Each PDF batch becomes one PPTX with editable slides, one slide per
                            // PDF page as the library produces them.
                            ConvertPdfBatchToPptx(
                                pdfBatch,
                                pptBatch,
                                logger);

                            ValidateOutput(
                                pptBatch,
                                $"PPTX batch {start}-{end}");

                            LogMemory(
                                $"After PDF->PPTX {start}-{end}",
                                logger);

                            CleanupMemory(logger);

                            // The batch PDF is deleted once its PPTX is validated, keeping only
                            // the PPTX parts for the merge.
                            DeleteFileSafe(
                                pdfBatch,
                                logger);

                            tempFiles.Add(pptBatch);

                            LogMemory(
                                $"Batch completed {start}-{end}",
                                logger);

                            CleanupMemory(logger);
                        }
                        catch
                        {
                            DeleteFileSafe(
                                pdfBatch,
                                logger);

                            DeleteFileSafe(
                                pptBatch,
                                logger);

                            throw;
                        }
                    }

                    // The merged deck is built in the temp folder first, so outputPath only ever
                    // receives a complete file.
                    string mergedPptx = Path.Combine(
                        tempFolder,
                        "merged.pptx");

                    MergePowerPointDocuments(
                        tempFiles,
                        mergedPptx,
                        logger);

                    ValidateOutput(
                        mergedPptx,
                        "Merged PPTX");

                    LogMemory(
                        "After PPTX merge",
                        logger);

                    CleanupMemory(logger);

                    if (legacyPpt)
                    {
                        // Legacy output is produced by loading the merged PPTX with Aspose.Slides
                        // and saving it as PPT.
                        using (Presentation presentation =
                            new Presentation(mergedPptx))
                        {
                            presentation.Save(
                                outputPath,
                                Aspose.Slides.Export.SaveFormat.Ppt);
                        }

                        LogMemory(
                            "After PPTX -> PPT",
                            logger);
                    }
                    else
                    {
                        // For a PPTX target the merged deck is copied to outputPath as it is.
                        File.Copy(
                            mergedPptx,
                            outputPath,
                            true);
                    }

                    if (toolversion == ToolVersion.Demo ||
                        toolversion == ToolVersion.Demo_No_Print)
                    {
                        // The watermark pass reopens the final file and saves it back in the
                        // format that matches its extension.
                        using (Presentation presentation =
                            new Presentation(outputPath))
                        {
                            PresentationConverter.AddPresentationWatermark(
                                presentation,
                                watermark,
                                logger);

                            presentation.Save(
                                outputPath,
                                legacyPpt
                                    ? Aspose.Slides.Export.SaveFormat.Ppt
                                    : Aspose.Slides.Export.SaveFormat.Pptx);
                        }

                        logger.WriteLog(
                            "Demo watermark added to final PowerPoint.",
                            1989,
                            "ConvertOxpsToPowerPoint");
                    }

                    // Checked after the watermark pass, so the validated file is the one the
                    // caller receives.
                    ValidateOutput(
                        outputPath,
                        extension.ToUpperInvariant());

                    success = true;

                    LogMemory(
                        "OXPS -> POWERPOINT SUCCESS",
                        logger);
                }
                finally
                {
                    foreach (string tempFile in tempFiles)
                    {
                        DeleteFileSafe(
                            tempFile,
                            logger);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"OXPS -> {extension.ToUpperInvariant()} failed: {ex}",
                    2022,
                    "ConvertOxpsToPowerPoint");

                throw;
            }
            finally
            {
                if (!success)
                {
                    // On failure the final PowerPoint file is deleted. Batch files and the temp
                    // folder are handled by the other cleanup steps.
                    DeleteFileSafe(
                        outputPath,
                        logger);
                }

                if (!string.IsNullOrWhiteSpace(
    tempFolder))
                {
                    DeleteDirectorySafe(
                        tempFolder,
                        logger);
                }

                CleanupMemory(logger);

                LogMemory(
                    "OXPS -> POWERPOINT END",
                    logger);
            }
        }

        /// <summary>
        /// Converts one temporary PDF batch into one temporary PPTX batch.
        /// </summary>
        private static void ConvertPdfBatchToPptx(
     string pdfPath,
     string pptxPath,
     LogGenerator logger)
        {
            try
            {
                LogMemory(
                    "Before PDF -> PPTX",
                    logger);

                using (Document pdfDocument =
                    new Document(pdfPath))
                {
                    // SlidesAsImages set to false asks Aspose.Pdf for editable slide content
                    // instead of one picture per slide.
                    PptxSaveOptions options = new PptxSaveOptions
                    {
                        SlidesAsImages = false
                    };

                    pdfDocument.Save(
                        pptxPath,
                        options);
                }

                // An empty or missing PPTX throws here, and the caller's inner catch then deletes
                // both batch files.
                ValidateOutput(
                    pptxPath,
                    "PPTX");

                LogMemory(
                    "After PDF -> PPTX",
                    logger);
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"PDF -> PPTX failed: {ex}",
                    2096,
                    "ConvertPdfBatchToPptx");

                throw;
            }
            finally
            {
                CleanupMemory(logger);
            }
        }

        /// <summary>
        /// Merges temporary PPTX batch files into a final PPTX document.
        /// </summary>
        private static void MergePowerPointDocuments(
    List<string> pptxFiles,
    string outputPath,
    LogGenerator logger)
        {
            if (pptxFiles == null ||
                pptxFiles.Count == 0)
            {
                throw new InvalidOperationException(
                    "No temporary PPTX files exist.");
            }

            // Missing files are dropped silently, so the first existing file becomes the base
            // deck.
            string[] existingFiles = pptxFiles
                .Where(File.Exists)
                .ToArray();

            if (existingFiles.Length == 0)
            {
                throw new FileNotFoundException(
                    "No temporary PPTX files were found.");
            }

            try
            {
                LogMemory(
                    "PPTX MERGE START",
                    logger);

                // Load the FIRST presentation
                using (Presentation firstPresentation = new Presentation(existingFiles[0]))
                {
                    // Add remaining presentations one by one
                    for (int index = 1; index < existingFiles.Length; index++)
                    {
                        logger.WriteLog(
                            "[PPTX MERGE] Adding: " + existingFiles[index],
                            2149,
                            "MergePowerPointDocuments");

                        using (Presentation currentPresentation =
                            new Presentation(existingFiles[index]))
                        {
                            // AddClone appends a copy of each slide to the end of the first deck,
                            // so batch order is kept as page order. Each source deck is disposed
                            // as soon as its slides are copied.
                            foreach (ISlide slide in currentPresentation.Slides)
                            {
                                firstPresentation.Slides.AddClone(slide);
                            }
                        }

                        CleanupMemory(logger);
                    }

                    // Save final combined presentation
                    firstPresentation.Save(
                        outputPath,
                        Aspose.Slides.Export.SaveFormat.Pptx);
                }

                // The merged deck is always saved as PPTX here; ConvertOxpsToPowerPoint converts
                // it to PPT afterwards when needed.
                ValidateOutput(
                    outputPath,
                    "Merged PPTX");

                LogMemory(
                    "PPTX MERGE END",
                    logger);
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"PPTX merge failed: {ex}",
                    2184,
                    "MergePowerPointDocuments");

                throw;
            }
            finally
            {
                CleanupMemory(logger);
            }
        }
        /// <summary>
        /// OXPS -> EPUB conversion.
        /// </summary>
        private static void ConvertOxpsToEpub(
            string oxpsPath,
            string outputFolder,
            string fileName,
            LogGenerator logger)
        {
            ValidateOxpsFile(oxpsPath);

            string outputEpub = GetUniqueOutputPath(
                outputFolder,
                fileName,
                "epub");

            bool success = false;

            try
            {
                // Loads the whole document through Aspose.Pdf and saves it as EPUB in one call,
                // with no temporary files.
                using (Document oxpsAsPdf = LoadOxpsAsPdf(oxpsPath))
                {
                    oxpsAsPdf.Save(
                        outputEpub,
                        Aspose.Pdf.SaveFormat.Epub);
                }

                ValidateOutput(
                    outputEpub,
                    "EPUB");

                success = true;
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"OXPS -> EPUB failed: {ex}",
                    2239,
                    "ConvertOxpsToEpub");

                throw;
            }
            finally
            {
                if (!success)
                {
                    // A partial EPUB is removed on failure.
                    DeleteFileSafe(
                        outputEpub,
                        logger);
                }

                CleanupMemory(logger);
            }
        }

        /// <summary>
        /// OXPS -> HTML conversion.
        /// </summary>
        private static void ConvertOxpsToHtml(
    string oxpsPath,
    string outputFolder,
    string fileName,
    LogGenerator logger,
    ToolVersion toolversion,
    string watermarkText)
        {
            ValidateOxpsFile(oxpsPath);

            Directory.CreateDirectory(outputFolder);

            string outputHtml = GetUniqueOutputPath(
                outputFolder,
                fileName,
                "html");

            bool success = false;
            string tempFolder = null;

            try
            {
                LogMemory(
                    "OXPS -> HTML START",
                    logger);

                // A GUID-named temp folder keeps the batch PDFs and HTML files of concurrent
                // conversions apart.
                tempFolder = Path.Combine(
         Path.GetTempPath(),
         $"oxps_html_{Guid.NewGuid():N}");

                Directory.CreateDirectory(tempFolder);

                int pageCount;

                using (XpsDocument document = new XpsDocument(oxpsPath))
                {
                    pageCount = document.TotalPageCount;
                }

                if (pageCount <= 0)
                {
                    throw new InvalidOperationException(
                        "OXPS document contains no pages.");
                }

                List<string> tempFiles = new List<string>();

                try
                {
                    // 15 pages per batch: 40 pages give 1-15, 16-30 and 31-40.
                    const int batchSize = 15;

                    for (
                        int start = 1;
                        start <= pageCount;
                        start += batchSize)
                    {
                        int end = Math.Min(
                            start + batchSize - 1,
                            pageCount);

                        LogMemory(
                            $"Before batch {start}-{end}",
                            logger);

                        string pdfBatch = Path.Combine(
                            tempFolder,
                            $"batch_{start:D8}_{end:D8}.pdf");

                        string htmlBatch = Path.Combine(
                            tempFolder,
                            $"batch_{start:D8}_{end:D8}.html");

                        try
                        {
                            // ConvertOxpsBatchToPdf validates the batch PDF itself and deletes it
                            // if it fails.
                            ConvertOxpsBatchToPdf(
                                oxpsPath,
                                pdfBatch,
                                start,
                                end,
                                logger);

                            CleanupMemory(logger);

                            ConvertPdfBatchToHtml(
                                pdfBatch,
                                htmlBatch,
                                logger);

                            // An empty or missing HTML batch throws, and the inner catch then
                            // removes both of this batch's files.
                            ValidateOutput(
                                htmlBatch,
                                $"HTML batch {start}-{end}");

                            LogMemory(
                                $"After PDF->HTML {start}-{end}",
                                logger);

                            CleanupMemory(logger);

                            // The batch PDF is deleted as soon as its HTML exists.
                            DeleteFileSafe(
                                pdfBatch,
                                logger);

                            tempFiles.Add(htmlBatch);

                            LogMemory(
                                $"Batch completed {start}-{end}",
                                logger);
                        }
                        catch
                        {
                            DeleteFileSafe(
                                pdfBatch,
                                logger);

                            DeleteFileSafe(
                                htmlBatch,
                                logger);

                            throw;
                        }
                    }

                    // Combines the batch bodies into one HTML file at outputHtml.
                    MergeHtmlFiles(
                        tempFiles,
                        outputHtml,
                        logger);

                    if (toolversion == ToolVersion.Demo ||
                        toolversion == ToolVersion.Demo_No_Print)
                    {
                        // The watermark is a fixed, centred, rotated, translucent text block with
                        // pointer events off, so it overlays the page without blocking clicks. The
                        // tool name is HTML-encoded, so characters such as < or & cannot break the
                        // markup.
                        string html = File.ReadAllText(outputHtml);

                        string watermark = "\r\n<style>\r\n" +
                            "    .demo-watermark {\r\n" +
                            "        position: fixed;\r\n" +
                            "        top: 50%;\r\n" +
                            "        left: 50%;\r\n" +
                            "        transform: translate(-50%, -50%) rotate(-35deg);\r\n" +
                            "        font-size: 55px;\r\n" +
                            "        font-weight: bold;\r\n" +
                            "        color: rgba(128, 128, 128, 0.18);\r\n" +
                            "        white-space: nowrap;\r\n" +
                            "        pointer-events: none;\r\n" +
                            "        z-index: 999999;\r\n" +
                            "    }\r\n" +
                            "</style>\r\n" +
                            "<div class='demo-watermark'>" +
    System.Net.WebUtility.HtmlEncode(
        watermarkText) +
"</div>";

                        // Contains and Replace are case-sensitive, and Replace acts on every
                        // "</body>" in the text. MergeHtmlFiles writes a lower-case closing tag,
                        // so the style and div normally land just before it; without one they are
                        // appended at the end.
                        if (html.Contains("</body>"))
                        {
                            html = html.Replace(
                                "</body>",
                                watermark + "</body>");
                        }
                        else
                        {
                            html += watermark;
                        }

                        File.WriteAllText(
                            outputHtml,
                            html);

                        logger.WriteLog(
                            "Demo watermark added to final HTML.",
                            2473,
                            "ConvertOxpsToHtml");
                    }

                    // Validated after any watermark write, so the check covers the final file.
                    ValidateOutput(
                        outputHtml,
                        "HTML");

                    success = true;

                    LogMemory(
                        "OXPS -> HTML SUCCESS",
                        logger);
                }
                finally
                {
                    foreach (string tempFile in tempFiles)
                    {
                        DeleteFileSafe(
                            tempFile,
                            logger);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"OXPS -> HTML failed: {ex}",
                    2501,
                    "ConvertOxpsToHtml");

                throw;
            }
            finally
            {
                if (!success)
                {
                    // On failure the merged HTML is deleted, so only a complete, validated file
                    // remains.
                    DeleteFileSafe(
                        outputHtml,
                        logger);
                }

                if (!string.IsNullOrWhiteSpace(
    tempFolder))
                {
                    DeleteDirectorySafe(
                        tempFolder,
                        logger);
                }

                CleanupMemory(logger);

                LogMemory(
                    "OXPS -> HTML END",
                    logger);
            }
        }

        /// <summary>
        /// Saves one batch PDF as a single HTML page (SplitIntoPages is false). With NoEmbedding,
        /// the library writes parts such as images and styles as separate files instead of
        /// embedding them.
        /// </summary>
        private static void ConvertPdfBatchToHtml(
    string pdfPath,
    string htmlPath,
    LogGenerator logger)
        {
            try
            {
                using (Document pdfDocument =
                    new Document(pdfPath))
                {
                    HtmlSaveOptions options =
                        new HtmlSaveOptions
                        {
                            PartsEmbeddingMode =
                                HtmlSaveOptions
                                    .PartsEmbeddingModes
                                    .NoEmbedding,

                            SplitIntoPages = false
                        };

                    pdfDocument.Save(
                        htmlPath,
                        options);
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"PDF -> HTML failed: {ex}",
                    2560,
                    "ConvertPdfBatchToHtml");

                throw;
            }
            finally
            {
                CleanupMemory(logger);
            }
        }

        /// <summary>
        /// Writes a new UTF-8 HTML document without a byte order mark. Its body holds each batch's
        /// body content, in list order, inside its own div with class html-batch. Batch files are
        /// read as UTF-8, files that no longer exist are skipped, and only the body of each batch
        /// is carried over.
        /// </summary>
        private static void MergeHtmlFiles(
            List<string> htmlFiles,
            string outputPath,
            LogGenerator logger)
        {
            if (htmlFiles == null ||
                htmlFiles.Count == 0)
            {
                throw new InvalidOperationException(
                    "No temporary HTML files exist.");
            }

            string[] existingFiles = htmlFiles
                .Where(File.Exists)
                .ToArray();

            if (existingFiles.Length == 0)
            {
                throw new FileNotFoundException(
                    "No temporary HTML files were found.");
            }

            try
            {
                // The false argument truncates any existing file instead of appending to it.
                using (StreamWriter writer =
                    new StreamWriter(
                        outputPath,
                        false,
                        new System.Text.UTF8Encoding(false)))
                {
                    writer.WriteLine("<!DOCTYPE html>");
                    writer.WriteLine("<html>");
                    writer.WriteLine("<head>");
                    writer.WriteLine(
                        "<meta charset=\"utf-8\" />");
                    writer.WriteLine("</head>");
                    writer.WriteLine("<body>");

                    foreach (string file in existingFiles)
                    {
                        string html = File.ReadAllText(
                            file,
                            System.Text.Encoding.UTF8);

                        string body = ExtractHtmlBody(html);

                        writer.WriteLine(
                            "<div class=\"html-batch\">");

                        writer.WriteLine(body);

                        writer.WriteLine("</div>");
                    }

                    writer.WriteLine("</body>");
                    writer.WriteLine("</html>");
                }

                // A merge whose body list turned out empty still passes, because the fixed header
                // and footer lines always give the file some length.
                ValidateOutput(
                    outputPath,
                    "Merged HTML");

                logger.WriteLog(
                    $"[OXPS->HTML] Merged {existingFiles.Length} HTML batches.",
                    2657,
                    "MergeHtmlFiles");
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"MergeHtmlFiles failed: {ex}",
                    2663,
                    "MergeHtmlFiles");

                throw;
            }
        }

        /// <summary>
        /// Returns the text between the end of the first &lt;body...&gt; tag and the last
        /// &lt;/body&gt;, both found ignoring case. For "&lt;html&gt;&lt;BODY
        /// class=a&gt;Hi&lt;/body&gt;&lt;/html&gt;" the result is "Hi". With no body tag the whole
        /// text comes back unchanged.
        /// </summary>
        private static string ExtractHtmlBody(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                return string.Empty;

            int bodyStart = html.IndexOf(
                "<body",
                StringComparison.OrdinalIgnoreCase);

            if (bodyStart < 0)
                return html;

            int contentStart = html.IndexOf(
                ">",
                bodyStart,
                StringComparison.OrdinalIgnoreCase);

            if (contentStart < 0)
                return html;

            // Skips the '>' itself, so the content starts just after the opening tag.
            contentStart++;

            int bodyEnd = html.LastIndexOf(
                "</body>",
                StringComparison.OrdinalIgnoreCase);

            // A missing closing tag, or one found before the opening tag ends, leaves everything
            // from contentStart to the end of the text.
            if (bodyEnd < contentStart)
                return html.Substring(contentStart);

            return html.Substring(
                contentStart,
                bodyEnd - contentStart);
        }

        /// <summary>
        /// OXPS -> image conversion.
        /// Each OXPS page becomes one image.
        /// </summary>
        private static void ConvertOxpsToImage(
           string oxpsPath,
           string outputFolder,
           string fileName,
           string format,
           ToolVersion toolVersion,
           LogGenerator logger)
        {
            ValidateOxpsFile(oxpsPath);

            // A new, not yet existing folder is used for each call: report, then report(1), and so
            // on. On failure the whole folder is removed, along with any pages already written.
            string imageFolder =
                GetDocumentOutputFolder(
                    outputFolder,
                    fileName);

            bool success = false;

            try
            {
                using (Document oxpsAsPdf = LoadOxpsAsPdf(oxpsPath))
                {
                    int pageCount =
                        oxpsAsPdf.Pages.Count;

                    // This path renders at 150 dpi; ConvertXpsToImage uses 100 dpi.
                    Aspose.Pdf.Devices.Resolution resolution =
                        new Aspose.Pdf.Devices.Resolution(
                            150);

                    for (
                        int pageNumber = 1;
                        pageNumber <= pageCount;
                        pageNumber++)
                    {
                        // Files are named base_pageNumber with the format lower-cased, for example
                        // report_3.png. A JPEG request keeps .jpeg and a TIF request keeps .tif.
                        string imagePath =
                            Path.Combine(
                                imageFolder,
                                $"{fileName}_{pageNumber}.{format.ToLowerInvariant()}");

                        using (FileStream imageStream =
                            new FileStream(
                                imagePath,
                                FileMode.Create,
                                FileAccess.Write,
                                FileShare.None))
                        {
                            // Aspose.Pdf page collections are 1-based, which matches the loop.
                            RenderImage(
                                oxpsAsPdf.Pages[pageNumber],
                                imageStream,
                                format,
                                resolution);
                        }

                        // Checked before the watermark call, so an empty render fails before
                        // anything else touches the file.
                        ValidateOutput(
                            imagePath,
                            $"{format} page {pageNumber}");

                        // Called for every page with the tool version and a tool name that falls
                        // back to a fixed default when the configuration lookup throws.
                        PDFConverter.AddImageWatermark(
                            imagePath,
                            toolVersion,
                            GetToolName());
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"OXPS -> {format} failed: {ex}",
                    2794,
                    "ConvertOxpsToImage");

                throw;
            }
            finally
            {
                if (!success)
                {
                    DeleteDirectorySafe(
                        imageFolder,
                        logger);
                }

                CleanupMemory(logger);
            }
        }

        /// <summary>
        /// Writes one PDF page as an image to an open stream using the Aspose.Pdf device for the
        /// format; the caller owns and disposes the stream. Unknown formats throw, unlike
        /// RenderXpsPageToImage, which falls back to JPEG.
        /// </summary>
        private static void RenderImage(
            Page page,
            Stream output,
            string format,
            Aspose.Pdf.Devices.Resolution resolution)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            if (output == null)
                throw new ArgumentNullException(nameof(output));

            if (!output.CanWrite)
                throw new InvalidOperationException(
                    "Output stream is not writable.");

            // Matching ignores case, so "png" and "PNG" select the same device.
            switch (format.ToUpperInvariant())
            {
                case "PNG":
                    Aspose.Pdf.Devices.PngDevice pngDevice =
                        new Aspose.Pdf.Devices.PngDevice(
                            resolution);

                    pngDevice.Process(
                        page,
                        output);
                    break;

                case "JPG":
                case "JPEG":
                    Aspose.Pdf.Devices.JpegDevice jpegDevice =
                        new Aspose.Pdf.Devices.JpegDevice(
                            resolution);

                    jpegDevice.Process(
                        page,
                        output);
                    break;

                case "BMP":
                    Aspose.Pdf.Devices.BmpDevice bmpDevice =
                        new Aspose.Pdf.Devices.BmpDevice(
                            resolution);

                    bmpDevice.Process(
                        page,
                        output);
                    break;

                case "GIF":
                    Aspose.Pdf.Devices.GifDevice gifDevice =
                        new Aspose.Pdf.Devices.GifDevice(
                            resolution);

                    gifDevice.Process(
                        page,
                        output);
                    break;

                case "TIF":
                case "TIFF":
                    Aspose.Pdf.Devices.TiffDevice tiffDevice =
                        new Aspose.Pdf.Devices.TiffDevice(
                            resolution);

                    tiffDevice.Process(
                        page,
                        output);
                    break;

                default:
                    throw new NotSupportedException(
                        "Image format '" + format + "' is not supported.");
            }
        }

        /// <summary>
        /// Validates the source, registers the application's Fonts folder with Aspose.Pdf, then
        /// opens the package with Aspose.Page's default load options. The caller owns the returned
        /// document and must dispose it.
        /// </summary>
        private static XpsDocument LoadOxpsDocument(
string oxpsPath)
        {
            ValidateOxpsFile(oxpsPath);
            RegisterFonts();

            return new XpsDocument(
                oxpsPath,
                new Aspose.Page.XPS.XpsLoadOptions());
        }
        /// <summary>
        /// Loads an OXPS file as an Aspose.PDF document.
        /// OXPS is the XML paper package used by XPS/OpenXPS documents.
        /// </summary>
        private static Document LoadOxpsAsPdf(string oxpsPath)
        {
            ValidateOxpsFile(oxpsPath);

            RegisterFonts();

            // Load failures are wrapped in InvalidOperationException with the original as inner
            // exception. The validation errors above are not wrapped.
            try
            {
                Aspose.Pdf.XpsLoadOptions options =
                    new Aspose.Pdf.XpsLoadOptions();

                return new Document(
                    oxpsPath,
                    options);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "The OXPS file could not be loaded by Aspose.PDF. " +
                    "The installed Aspose.PDF version may not support this " +
                    "OpenXPS document directly.",
                    ex);
            }
        }

        /// <summary>
        /// Registers application fonts so OXPS pages can use fonts supplied
        /// with the converter application.
        /// </summary>
        private static void RegisterFonts()
        {
            string fontFolder = Path.Combine(
                AppContext.BaseDirectory,
                "Fonts");

            if (!Directory.Exists(fontFolder))
            {
                return;
            }

            try
            {
                // Adds the folder to Aspose.Pdf's process-wide FontRepository.Sources, so it
                // affects later Aspose.Pdf loads in this process as well. Any error is swallowed.
                Aspose.Pdf.Text.FontRepository.Sources.Add(
                    new Aspose.Pdf.Text.FolderFontSource(
                        fontFolder));
            }
            catch
            {
                // Font registration should not prevent conversion.
            }
        }

        /// <summary>
        /// Returns only folders that exist, Windows fonts first, then the application's Fonts
        /// folder; the array can be empty. ConvertOxpsToPdf and ConvertOxpsBatchToPdf pass it to
        /// Aspose.Page's PdfSaveOptions.
        /// </summary>
        private static string[] GetFontFolders()
        {
            List<string> folders = new List<string>();

            // System fonts
            string windowsFonts = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.Windows),
                "Fonts");

            if (Directory.Exists(windowsFonts))
            {
                folders.Add(windowsFonts);
            }

            // Document-Viewer embedded fonts
            string appFonts = Path.Combine(
                AppContext.BaseDirectory,
                "Fonts");

            if (Directory.Exists(appFonts))
            {
                folders.Add(appFonts);
            }

            return folders.ToArray();
        }

        /// <summary>
        /// Renders every page of an XPS file to images at 100 dpi through Aspose.Pdf's XPS loader,
        /// one file per page in a new per-document folder. It accepts any existing path, not only
        /// .oxps, and replaces the fileName and outputFolder arguments with values derived from the
        /// path. Demo and Demo_No_Print images get a watermark. Failures are logged and rethrown,
        /// and a full forced collection always runs at the end.
        /// </summary>
        private static void ConvertXpsToImage(
      string xpsPath,
      string outputFolder,
      string fileName,
        LogGenerator logger,
        string ext,
        ToolVersion toolVerson)
        {
            if (!File.Exists(xpsPath))
                throw new FileNotFoundException(
                    "XPS file not found: " + xpsPath);

            try
            {
                // The fileName argument is overwritten, so the base name always comes from the
                // source path.
                fileName = GetSafeFileNameFromXps(xpsPath);
               outputFolder = GetDocumentOutputFolder(outputFolder, fileName);

                Directory.CreateDirectory(outputFolder);

                Aspose.Pdf.XpsLoadOptions loadOptions = new Aspose.Pdf.XpsLoadOptions();

                using (Document pdfDoc =
                    new Document(
                        xpsPath,
                        loadOptions))
                {
                    Resolution resolution =
                        new Resolution(
                            100);

                    for (
                        int pageIndex = 1;
                        pageIndex <= pdfDoc.Pages.Count;
                        pageIndex++)
                    {
                        string imagePath =
                            Path.Combine(
                                outputFolder,
                                $"{fileName}_{pageIndex}.{ext}"
                            );

                        string imageDir =
                            Path.GetDirectoryName(
                                imagePath);

                        if (!string.IsNullOrEmpty(
                                imageDir))
                        {
                            Directory.CreateDirectory(
                                imageDir);
                        }

                        // Uses a 64 KB buffer. The explicit Flush pushes buffered bytes to disk
                        // before the size check below.
                        using (FileStream imageStream =
                            new FileStream(
                                imagePath,
                                FileMode.Create,
                                FileAccess.Write,
                                FileShare.None,
                                65536))
                        {
                            RenderXpsPageToImage(
                                pdfDoc.Pages[pageIndex],
                                imageStream,
                                ext,
                                resolution);

                            imageStream.Flush();
                        }

                        // Each page is checked right after its stream closes, so a failure names
                        // the exact image file that came out empty.
                        if (!File.Exists(imagePath) ||
                            new FileInfo(imagePath).Length == 0)
                        {
                            throw new Exception(
                                "Generated " +
                                ext.ToUpperInvariant() +
                                " is empty or was not created: " +
                                imagePath);
                        }

                        if (toolVerson == ToolVersion.Demo ||
                            toolVerson == ToolVersion.Demo_No_Print)
                        {
                            PDFConverter.AddImageWatermark(
                                imagePath,
                                toolVerson,
                                ApplicationConfig.GetObject
                                    .GetToolObject()
                                    .GetToolName());
                        }
                    }

                    // Asks Aspose.Pdf to release memory held by the document before it is
                    // disposed.
                    pdfDoc.FreeMemory();
                }
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                    $"XPS -> {ext} failed: {ex}",
                    3088,
                    "ConvertXpsToImage");

                throw;
            }
            finally
            {
                CleanupMemory();
            }
        }

        /// <summary>
        /// Forces the heavy XPS/PDF objects to be released.
        /// </summary>
        private static void CleanupMemory()
        {
            // Runs a blocking, compacting full collection, then lets finalizers run, then a second
            // collection to reclaim objects the finalizers released.
            GC.Collect(
                GC.MaxGeneration,
                GCCollectionMode.Forced,
                true,
                true);

            GC.WaitForPendingFinalizers();

            GC.Collect(
                GC.MaxGeneration,
                GCCollectionMode.Forced,
                true,
                true);

            // CompactOnce makes the next blocking full collection, the GC.Collect below, compact
            // the large object heap as well; the runtime resets the setting afterwards.
            System.Runtime.GCSettings
                .LargeObjectHeapCompactionMode =
                    System.Runtime
                        .GCLargeObjectHeapCompactionMode
                        .CompactOnce;

            GC.Collect();
        }

        /// <summary>
        /// Uses the same format-to-device mapping as RenderImage, but an unrecognised format falls
        /// back to JPEG instead of throwing.
        /// </summary>
        private static void RenderXpsPageToImage(
            Page page,
            Stream output,
            string format,
            Resolution resolution)
        {
            switch (format.ToUpperInvariant())
            {
                case "PNG":
                    new PngDevice(resolution).Process(
                        page,
                        output);
                    break;

                case "JPG":
                case "JPEG":
                    new JpegDevice(resolution).Process(
                        page,
                        output);
                    break;

                case "BMP":
                    new BmpDevice(resolution).Process(
                        page,
                        output);
                    break;

                case "GIF":
                    new GifDevice(resolution).Process(
                        page,
                        output);
                    break;

                case "TIF":
                case "TIFF":
                    new TiffDevice(resolution).Process(
                        page,
                        output);
                    break;

                default:
                    // Safe fallback.
                    new JpegDevice(resolution).Process(
                        page,
                        output);
                    break;
            }
        }

        /// <summary>
        /// Applies the same replacement rules as GetSafeFileName but has no fallback name, so a
        /// name made only of dots or spaces comes back empty.
        /// </summary>
        private static string GetSafeFileNameFromXps(
            string xpsPath)
        {
            string fileName =
                Path.GetFileNameWithoutExtension(xpsPath);

            fileName = fileName
                .Replace(
                    "\\",
                    "_")
                .Replace(
                    "/",
                    "_");

            foreach (char invalid in
                Path.GetInvalidFileNameChars())
            {
                fileName = fileName
                    .Replace(
                        invalid,
                        '_');
            }

            return fileName.Trim()
                .TrimEnd('.');
        }

        /// <summary>
        /// Checks run in this order and only the first failure is reported. The source-file check
        /// comes last, so an empty output folder is reported even when the source is also missing.
        /// </summary>
        private static void ValidateArguments(
            string oxpsPath,
            IEnumerable<string> targetFormats,
            string outputFolder,
            LogGenerator logger)
        {
            if (string.IsNullOrWhiteSpace(oxpsPath))
            {
                throw new ArgumentException(
                    "OXPS path cannot be empty.",
                    nameof(oxpsPath));
            }

            if (targetFormats == null)
            {
                throw new ArgumentNullException(
                    nameof(targetFormats));
            }

            if (string.IsNullOrWhiteSpace(outputFolder))
            {
                throw new ArgumentException(
                    "Output folder cannot be empty.",
                    nameof(outputFolder));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(
                    nameof(logger));
            }

            ValidateOxpsFile(oxpsPath);
        }

        /// <summary>
        /// Three checks, in order: the file exists, it is not zero bytes, and its extension is
        /// .oxps in any case. Report.OXPS passes and Report.xps throws ArgumentException. The file
        /// content is not inspected.
        /// </summary>
        private static void ValidateOxpsFile(string oxpsPath)
        {
            if (!File.Exists(oxpsPath))
            {
                throw new FileNotFoundException(
                    "OXPS file not found: " + oxpsPath,
                    oxpsPath);
            }

            FileInfo fileInfo =
                new FileInfo(oxpsPath);

            if (fileInfo.Length == 0)
            {
                throw new InvalidDataException(
                    "OXPS file is empty: " + oxpsPath);
            }

            string extension =
                Path.GetExtension(oxpsPath);

            if (!string.Equals(
                    extension,
                    ".oxps",
                    StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(
                    "Expected an .oxps file but received: " + oxpsPath);
            }
        }

        /// <summary>
        /// Called after each write to turn a silent library failure into an exception. The
        /// description only labels the message.
        /// </summary>
        private static void ValidateOutput(
            string outputPath,
            string description)
        {
            if (!File.Exists(outputPath))
            {
                throw new InvalidOperationException(
                    description + " was not created: " + outputPath);
            }

            FileInfo fileInfo =
                new FileInfo(outputPath);

            if (fileInfo.Length == 0)
            {
                throw new InvalidOperationException(
                    description + " is empty: " + outputPath);
            }
        }

        /// <summary>
        /// Strips the directory and extension, then sanitises: C:\in\My Doc.oxps gives "My Doc".
        /// </summary>
        private static string GetSafeFileNameFromOxps(string oxpsPath)
        {
            string fileName =
                Path.GetFileNameWithoutExtension(oxpsPath);

            return GetSafeFileName(fileName);
        }

        /// <summary>
        /// Replaces slashes and every character the platform forbids in file names with '_', then
        /// trims spaces and trailing dots. On Windows, "Q3: sales?. " becomes "Q3_ sales_". Null,
        /// blank, or a result left empty, such as from "...", falls back to ConvertedDocument.
        /// </summary>
        private static string GetSafeFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return "ConvertedDocument";
            }

            string safeName = fileName
                .Replace("\\", "_")
                .Replace("/", "_");

            foreach (char invalid in
                Path.GetInvalidFileNameChars())
            {
                safeName = safeName.Replace(
                    invalid,
                    '_');
            }

            safeName = safeName.Trim().TrimEnd('.');

            return string.IsNullOrWhiteSpace(safeName)
                ? "ConvertedDocument"
                : safeName;
        }

        /// <summary>
        /// Returns folder/name.ext, or the first free "name (n).ext" counting up from 1: with
        /// report.pdf and report (1).pdf present, report (2).pdf is returned. The extension is
        /// trimmed, stripped of a leading dot and lower-cased, so ".PDF" gives .pdf. The path is
        /// only checked, not created.
        /// </summary>
        private static string GetUniqueOutputPath(
            string outputFolder,
            string fileName,
            string extension)
        {
            Directory.CreateDirectory(outputFolder);

            string safeName =
                GetSafeFileName(fileName);

            string normalizedExtension =
                extension.Trim()
                    .TrimStart('.')
                    .ToLowerInvariant();

            string baseOutputPath = Path.Combine(
                outputFolder,
                safeName + "." + normalizedExtension);

            if (!File.Exists(baseOutputPath))
            {
                return baseOutputPath;
            }

            int counter = 1;

            while (true)
            {
                string candidatePath = Path.Combine(
                    outputFolder,
                    $"{safeName} ({counter}).{normalizedExtension}");

                if (!File.Exists(candidatePath))
                {
                    return candidatePath;
                }

                counter++;
            }
        }

        /// <summary>
        /// Unlike GetUniqueOutputPath, the suffix has no space and the folder is created here:
        /// report, then report(1), then report(2).
        /// </summary>
        private static string GetDocumentOutputFolder(
            string outputFolder,
            string fileName)
        {
            Directory.CreateDirectory(outputFolder);

            string safeName =
                GetSafeFileName(fileName);

            string baseFolder = Path.Combine(
                outputFolder,
                safeName);

            int counter = 0;
            string folder = baseFolder;

            while (Directory.Exists(folder))
            {
                counter++;

                folder = Path.Combine(
                    outputFolder,
                    $"{safeName}({counter})");
            }

            Directory.CreateDirectory(folder);

            return folder;
        }

        /// <summary>
        /// Deletion errors, such as a locked file, are logged instead of thrown, so cleanup in
        /// finally blocks cannot replace an exception already propagating. A null logger is
        /// tolerated.
        /// </summary>
        private static void DeleteFileSafe(
            string path,
            LogGenerator logger)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                logger?.WriteLog(
                    "Could not delete file '" +
                    path + "': " + ex.Message,
                    3407,
                    "DeleteFileSafe");
            }
        }

        /// <summary>
        /// Deletes the folder and everything in it recursively, with the same logging of errors and
        /// tolerance of a null logger.
        /// </summary>
        private static void DeleteDirectorySafe(
            string path,
            LogGenerator logger)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(
                        path,
                        true);
                }
            }
            catch (Exception ex)
            {
                logger?.WriteLog(
                    "Could not delete directory '" +
                    path + "': " + ex.Message,
                    3428,
                    "DeleteDirectorySafe");
            }
        }

        /// <summary>
        /// A lighter collection used between steps. Optimized mode lets the runtime skip it when a
        /// collection does not seem worthwhile, and blocking set to false allows a background
        /// collection. The heavier forced sequence is in the parameterless overload.
        /// </summary>
        private static void CleanupMemory(LogGenerator logger)
        {
            try
            {
                GC.Collect(
                    GC.MaxGeneration,
                    GCCollectionMode.Optimized,
                    false);
            }
            catch (Exception ex)
            {
                logger?.WriteLog(
                    "Memory cleanup warning: " + ex.Message,
                    3445,
                    "CleanupMemory");
            }
        }

        /// <summary>
        /// Falls back to "Document Viewer" when the configuration lookup throws, so image
        /// watermarking always receives a name.
        /// </summary>
        private static string GetToolName()
        {
            try
            {
                return ApplicationConfig.GetObject
                    .GetToolObject()
                    .GetToolName();
            }
            catch
            {
                return "Document Viewer";
            }
        }
    }
}
