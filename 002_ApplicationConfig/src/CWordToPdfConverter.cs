/*
 * Supplies the fixed settings of the Word to PDF converter through ITool: display name, index,
 * version, links, and the heading, subtitle and upgrade texts. Each method returns a constant, so
 * calls share no state and may run in any order.
 */
namespace ApplicationConfig;

public class CWordToPdfConverter:ITool
{
    public string GetToolName()
    {
        return "Solrevo Word to PDF Converter";
    }

    public int GetToolIndex()
    {
        return 39;
    }

    /// <summary>
    /// Builds a new one-entry list on each call; the name comes from GetToolName, but the id is
    /// hard-coded as 43 while GetToolIndex returns 39, so editing one does not update the other.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = 43 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/word-to-pdf-converter/buy-online";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/word-to-pdf-converter";
    }

    public string GetToolVersion()
    {
        return "1.0.0.1";
    }

    public string GetAboutLink()
    {
        return "https://solrevo.example/aboutUs";
    }

    public string GetUpgradTitile()
    {
        return "Unlock Word to Pdf Conversion";
    }

    public string GetUpgradSubTitile()
    {
        return "Demo mode limits you to 5 files with watermarks. Upgrade to Premium for unlimited processing, no watermarks, and full feature access.";
    }

    public string GetSubTitle()
    {
        return "Quick and Reliable Converter";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/word-to-pdf-converter/how-it-works";
    }

    public string MainHeading()
    {
        return "Word to PDF Converter Tool";
    }
}
