namespace ApplicationConfig;

public class CXpsToPdfConverter:ITool
{
    public string GetToolName()
    {
        return "Solrevo XPS to PDF Converter";
    }

    public int GetToolIndex()
    {
        return 53;
    }

    /// <summary>
    /// New one-entry list per call: the name comes from GetToolName, but the id is the literal 56,
    /// while GetToolIndex returns 53, so the two numbers must be changed separately.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = 56 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://www.solrevo.example/products/xps-to-pdf/buy-online?utm_source=Website&utm_medium=BuyBtn&utm_campaign=Buying";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/xps-to-pdf";
    }

    

    public string GetToolVersion()
    {
        return "1.0.0.2";
    }

    public string GetAboutLink()
    {
        return "https://solrevo.example/aboutUs";
    }

    public string GetUpgradTitile()
    {
        return "Unlock XPS to Pdf Conversion";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/xps-to-pdf/how-it-works";
    }

    /// <summary>
    /// The demo limits in this text (50 previews, 5 conversions) are only shown, not applied, in
    /// this class.
    /// </summary>
    public string GetUpgradSubTitile()
    {
        return "The Demo Version allows you to preview up to 50 files and convert up to 5 files. Upgrade to the Professional Version for unlimited file preview and conversion.";
    }

    public string GetSubTitle()
    {
        return "Quick and Reliable Converter";
    }

    public string MainHeading()
    {
        return "XPS to PDF Converter Tool";
    }

    /// <summary>
    /// It returns the same string as GetBuyLink; because ITool does not declare it, callers holding
    /// only an ITool cannot reach it.
    /// </summary>
    public string buyNowLink()
    {
        return "https://www.solrevo.example/products/xps-to-pdf/buy-online?utm_source=Website&utm_medium=BuyBtn&utm_campaign=Buying";

    }
}
