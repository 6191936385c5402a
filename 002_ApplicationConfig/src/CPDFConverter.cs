/*
 * Supplies the fixed settings of the PDF converter through ITool: display name, index, version,
 * links, and the heading, subtitle and upgrade texts. Each method returns a constant, apart from
 * GetModuleList, which derives its id from GetToolIndex.
 */
namespace ApplicationConfig;

public class CPDFConverter:ITool
{
    public string GetToolName()
    {
        return "Solrevo PDF Converter";
    }

    public int GetToolIndex()
    {
        return 35;
    }

    /// <summary>
    /// The id is computed as GetToolIndex plus 2, so 35 + 2 = 37; changing the index shifts the
    /// module id by the same amount. A new one-entry list is built on each call.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = GetToolIndex()+2 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/pdf-converter/buy-online";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/pdf-converter";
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
        return "Unlock PDF Conversion";
    }

    public string GetUpgradSubTitile()
    {
        return "Demo mode limits you to 5 files with watermarks. Upgrade to Premium for unlimited processing, no watermarks, and full feature access.";
    }

    public string GetSubTitle()
    {
        return "Reliable PDF Conversion";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/pdf-converter/how-it-works";
    }

    public string MainHeading()
    {
        return "PDF Converter Tool";
    }
}
