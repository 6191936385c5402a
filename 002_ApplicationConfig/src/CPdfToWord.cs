/*
 * Supplies the fixed settings of the PDF to Word converter through ITool: display name, index,
 * version, links, and the heading, subtitle and upgrade texts. Each method returns a constant, so
 * calls share no state and need no particular order.
 */
namespace ApplicationConfig;

public class CPdfToWord:ITool
{
    public string GetToolName()
    {
        return "Solrevo PDF to Word Converter";
    }

    public int GetToolIndex()
    {
        return 38;
    }

    /// <summary>
    /// New one-entry list per call: the name comes from GetToolName, but the id is the literal 41
    /// rather than GetToolIndex's 38, so the two numbers are maintained separately.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = 41 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/pdfToword-converter/buy-online";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/pdf-to-word-converter";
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
        return "Unlock PDF To Word Conversion";
    }

    public string GetUpgradSubTitile()
    {
        return "Demo mode limits you to 5 files with watermarks. Upgrade to Premium for unlimited processing, no watermarks, and full feature access.";
    }

    public string GetSubTitle()
    {
        return "High-Quality Conversion";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/pdf-to-word-converter/how-it-works";
    }

    public string MainHeading()
    {
        return "PDF to Word Converter Tool";
    }
}
