/*
 * Names five broad kinds of file; Document is 0 and Archive is 4.
 */
namespace Document_Viewer.Models
{
    public enum FileCategory
    {
        Document,
        Spreadsheet,
        Presentation,
        Image,
        Archive
    }
}
