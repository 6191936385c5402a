// Stand-in for the maker's licence library (LicenseApi), which can't be had here. It plays a
// licence server that always refuses: every tool is unlicensed (Demo) and every item check answers
// Expired. No key, setting, file or date changes these answers.
namespace LicenseApi
{
    public enum ToolVersion
    {
        NONE,
        Demo,
        Trial,
        Full,
        D2W,
        CORE,
        Demo_No_Print,
        VersionExpired
    }

    public enum ItemStatus
    {
        Expired
    }

    public class LicenseController
    {
        public LicenseController(int toolIndex, string toolName)
        {
        }

        public ToolVersion GetLicenceStatus(int nDemoDays)
        {
            return ToolVersion.Demo;
        }

        public ItemStatus GetItemStatusOnAddItem(int moduleId, string moduleName, string filePath, ref string comment)
        {
            return ItemStatus.Expired;
        }
    }
}
