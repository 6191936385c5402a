/*
 * Supplies the fixed settings of the image extractor through ITool: display name, index, version,
 * links, and the heading, subtitle and upgrade texts. Each method returns a constant, so calls
 * share no state; its upgrade text describes a 50-files-per-selection free limit instead of the
 * five-file wording used elsewhere.
 */
namespace ApplicationConfig;

public class CImageExtractor:ITool
{
    public string GetToolName()
    {
        return "Solrevo Image Extractor";
    }

    public int GetToolIndex()
    {
        return 58;
    }

    /// <summary>
    /// New one-entry list per call: the name comes from GetToolName, but the id is fixed at 60
    /// while GetToolIndex returns 58.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = 60 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/image-extractor/buy-online";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/image-extractor";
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
        return "Unlock Image Extractor";
    }

    /// <summary>
    /// This is display text only; the 50-file limit and watermark it mentions are not applied in
    /// this class.
    /// </summary>
    public string GetUpgradSubTitile()
    {
        return "You can process up to 50 files per selection in the free version. Files will include a watermark. Upgrade to Premium to remove limitations and access all features.";
    }

    public string GetSubTitle()
    {
        return "Advanced Image Extractor Tool";
    }

    public string MainHeading()
    {
        return "Image Extractor Tool";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/image-extractor/how-it-works";
    }
}
