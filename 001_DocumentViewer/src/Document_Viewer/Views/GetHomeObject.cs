namespace Document_Viewer.Views
{
    /// <summary>
    /// Holds the one home page, so every way back home shows the same page with its ticked file
    /// types.
    /// </summary>
    public static class GetHomeObject
    {
        public static AllFilesTypes HomeViewObject { get; set; }
    }
}
