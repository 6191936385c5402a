/*
 * Supplies the fixed settings of the document converter tool through ITool: its display name,
 * numeric index, version, web links, and the heading, subtitle and upgrade texts a caller shows.
 * Each method returns a constant, so the methods share no state and may be called in any order.
 */
namespace ApplicationConfig;

public class CDocumentConverter:ITool
{
    public string GetToolName()
    {
        return "Solrevo Document Converter";
    }

    public int GetToolIndex()
    {
        return 32;
    }

    /// <summary>
    /// Builds a fresh one-entry list on every call; the entry's name and id are read back from
    /// GetToolName and GetToolIndex, so they always match those values, giving an id of 32.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = GetToolIndex() });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/document-converter/buy-online";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/document-converter/how-it-works";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
       return "https://solrevo.example";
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
        return "Unlock file Conversion";
    }

    public string GetUpgradSubTitile()
    {
        return "Demo mode limits you to 5 files with watermarks. Upgrade to Premium for unlimited processing, no watermarks, and full feature access.";
    }

    public string GetSubTitle()
    {
        return "Fast Document Processing";
    }

    public string MainHeading()
    {
        return "Document Converter Tool";
    }
}
