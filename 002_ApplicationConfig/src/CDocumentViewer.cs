/*
 * Supplies the fixed settings of the document viewer tool through ITool: display name, index,
 * version, links, and the heading, subtitle and upgrade texts. Each method returns a constant, so
 * there is no shared state and no required call order.
 */
namespace ApplicationConfig;

public class CDocumentViewer:ITool
{
    public string GetToolName()
    {
        return "Solrevo Document Viewer";
    }

    public int GetToolIndex()
    {
        return 31;
    }

    /// <summary>
    /// Returns a new one-entry list on each call, taking the name and id from GetToolName and
    /// GetToolIndex, so the id is 31.
    /// </summary>
    public List<ModuleData> GetModuleList()
    {
        List<ModuleData> moduleList = new List<ModuleData>();

        moduleList.Add(new ModuleData() { ModuleName = GetToolName(), ModuleId = GetToolIndex() });
        return moduleList;
    }

    public string GetBuyLink()
    {
        return "https://solrevo.example/products/document-viewer/buy-online";
    }

    public string GetContactLinks()
    {
        return "https://solrevo.example/contactUs";
    }

    public string GetWebsiteLink()
    {
        return "https://solrevo.example/products/document-viewer";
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
        return "Unlock Document Viewer";
    }

    /// <summary>
    /// The embedded CRLF splits this upgrade message into two lines wherever it is shown unchanged.
    /// </summary>
    public string GetUpgradSubTitile()
    {
        return "Unlock 50+ document view capability for all file types.\r\nEnjoy fast, clear, and responsive document viewing experience.";
    }

    public string GetHelpLink()
    {
        return "https://www.solrevo.example/products/document-viewer/how-it-works";
    }

    public string GetSubTitle()
    {
        return "Fast and Easy Document Viewing";
    }

    public string MainHeading()
    {
        return "Document Viewer Tool";
    }
}
