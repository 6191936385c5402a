namespace ApplicationConfig;

public class CXpsViewer:ITool
{
    public string GetToolName()
    {
        return "Solrevo XPS Viewer";
    }

    public int GetToolIndex()
    {
        return 51;
    }

    /// <summary>
    /// New one-entry list per call: the name comes from GetToolName, but the id is fixed at 58,
    /// while GetToolIndex returns 51, so updating one leaves the other unchanged.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = 58 });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://www.solrevo.example/products/xps-viewer/buy-online?utm_source=Website&utm_medium=BuyBtn&utm_campaign=Buying";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/xps-viewer";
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
        return "Unlock XPS Viewer";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/xps-viewer/how-it-works";
    }

    /// <summary>
    /// Only display text; the 50-preview and 5-conversion limits it states are not enforced here.
    /// </summary>
    public string GetUpgradSubTitile()
    {
        return "The Demo Version allows you to preview up to 50 files and convert up to 5 files. Upgrade to the Professional Version for unlimited file preview and conversion.";
    }

    public string GetSubTitle()
    {
        return "Quick and Reliable Viewer";
    }

    public string MainHeading()
    {
        return "XPS Viewer Tool";
    }

    /// <summary>
    /// Not declared in ITool, so it can be called only on a CXpsViewer reference; it returns the
    /// same string as GetBuyLink, and both must be edited together.
    /// </summary>
    public string buyNowLink()
    {
        return "https://www.solrevo.example/products/xps-viewer/buy-online?utm_source=Website&utm_medium=BuyBtn&utm_campaign=Buying";

    }
}
