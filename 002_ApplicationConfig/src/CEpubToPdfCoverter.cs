/*
 * Supplies the fixed settings of the EPUB to PDF converter through ITool: display name, index,
 * version, links, and the heading, subtitle and upgrade texts. Every method returns a constant, so
 * calls share no state and need no order.
 */
namespace ApplicationConfig;

public class CEpubToPdfCoverter:ITool
{
    public string GetToolName()
    {
        return "Solrevo EPUB to PDF Converter";
    }

    public int GetToolIndex()
    {
        return 44;
    }

    /// <summary>
    /// Returns a new one-entry list per call; the name comes from GetToolName, but the id is the
    /// literal 48 rather than GetToolIndex's 44, so changing either number leaves the other
    /// unchanged.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = 48 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/epub-to-pdf-converter/buy-online";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/epub-to-pdf-converter";
    }



    public string GetToolVersion()
    {
        return "1.0.0.1";
    }

    public string GetAboutLink()
    {
        return "https://solrevo.example/about";
    }

    public string GetUpgradTitile()
    {
        return "Unlock Solrevo EPUB to PDF Converter";
    }

    public string GetUpgradSubTitile()
    {
        return "Demo mode limits you to 5 files with watermarks. Upgrade to Premium for unlimited processing, no watermarks, and full feature access.";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/epub-to-pdf-converter/how-it-works";
    }

    public string GetSubTitle()
    {
        return "Convert EPUB to PDF Effortlessly";
    }

    public string MainHeading()
    {
        return "EPUB to PDF Converter Tool";
    }
}
