/*
 * Holds a single folder path and nothing else.
 */
namespace Document_Viewer.Models
{
    public class ConvertedFolderItem
    {
        public string FolderPath { get; set; }
    }
}
