namespace ApplicationConfig;

public class CXpsConverter:ITool
{
    public string GetToolName()
    {
        return "Solrevo XPS Converter";
    }

    public int GetToolIndex()
    {
        return 57;
    }

    /// <summary>
    /// Both the name and the id come from this class's own methods, so the single module entry
    /// carries id 57, the same value as GetToolIndex.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = GetToolIndex() });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://www.solrevo.example/products/xps-converter/buy-online?utm_source=Website&utm_medium=BuyBtn&utm_campaign=Buying";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/xps-converter/how-it-works";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/xps-converter";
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
        return "Unlock XPS Conversion";
    }

    /// <summary>
    /// The upgrade text states separate demo limits of 50 previews and 5 conversions; nothing in
    /// this class enforces them.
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
        return "XPS Converter Tool";
    }

    /// <summary>
    /// Not declared in ITool, so it is reachable only through a CXpsConverter reference. It returns
    /// the same string as GetBuyLink, and the two must be kept in step by hand.
    /// </summary>
    public string buyNowLink()
    {
        return "https://www.solrevo.example/products/xps-converter/buy-online?utm_source=Website&utm_medium=BuyBtn&utm_campaign=Buying";

    }
}
