/*
 * Holds static identity values for the tool: title and name, numeric tool and module identifiers,
 * a module name and web link strings.
 */
namespace Document_Viewer.ToolDetails
{
    public class CToolDetails
    {
        public static string ToolTitle { get; } = "Solrevo Document Viewer";
        /// <summary>
        /// Unlike ToolTitle, these are public fields, so any code can reassign them at runtime.
        /// </summary>
        public static string ToolName = "Solrevo Document Viewer";
        public static int ToolId = 31;
        public static string ModuleName = "Document Viewer";
        public static int ModuleId = 31;

        public static string aboutLink = "https://solrevo.example";
        public static string contactLink = "https://solrevo.example";
        public static string buyNowLink = "https://solrevo.example/products/document-viewer/buy-online";
        public static string websiteLinks = "https://solrevo.example";
    }
}
