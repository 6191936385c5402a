/*
 * Supplies the fixed settings of the image converter through ITool: display name, index, version,
 * links, and the heading, subtitle and upgrade texts. Each method returns a constant, so there is
 * no shared state and no required call order.
 */
namespace ApplicationConfig;

public class CImageConverter:ITool
{
    public string GetToolName()
    {
        return "Solrevo Image Converter";
    }

    /// <summary>
    /// Callers asking for the tool's index get 37; GetModuleList does not read this method.
    /// </summary>
    public int GetToolIndex()
    {
        return 37;
    }

    /// <summary>
    /// New one-entry list per call: the name comes from GetToolName, but the id is the literal 40,
    /// not the index 37, so the two numbers change independently.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = 40 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/image-converter/buy-online";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/image-converter";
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
        return "Unlock Image Coverter";
    }

    public string GetUpgradSubTitile()
    {
        return "Demo mode limits you to 5 files with watermarks. Upgrade to Premium for unlimited processing, no watermarks, and full feature access.";
    }

    public string GetSubTitle()
    {
        return "Advanced Image Converter Tool";
    }

    public string MainHeading()
    {
        return "Image Converter Tool";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/image-converter/how-it-works";
    }
}
