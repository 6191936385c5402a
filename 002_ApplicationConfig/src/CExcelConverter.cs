/*
 * Supplies the fixed settings of the Excel converter through ITool: display name, index, version,
 * links, and the heading, subtitle and upgrade texts. Every method returns a constant, so calls
 * share no state and need no order.
 */
namespace ApplicationConfig;

public class CExcelConverter:ITool
{
    public string GetToolName()
    {
        return "Solrevo Excel Converter";
    }

    public int GetToolIndex()
    {
        return 45;
    }

    /// <summary>
    /// New one-entry list on each call: the name comes from GetToolName, but the id is fixed at 49,
    /// which differs from GetToolIndex's 45 and must be edited separately.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = 49 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/excel-converter/buy-online";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/excel-converter";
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
        return "Unlock Excel Coverter";
    }

    /// <summary>
    /// This is display text only; nothing in this class enforces the five-file demo limit it
    /// describes.
    /// </summary>
    public string GetUpgradSubTitile()
    {
        return "Demo mode limits you to 5 files with watermarks. Upgrade to Premium for unlimited processing, no watermarks, and full feature access.";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/excel-converter/how-it-works";
    }

    public string GetSubTitle()
    {
        return "Seamless Data Conversion";
    }

    public string MainHeading()
    {
        return "Excel Converter Tool";
    }
}
