/*
 * Contract for each tool's fixed settings: name, index, module list, version, links, and heading
 * and upgrade texts. Extra methods such as buyNowLink fall outside it.
 */
namespace ApplicationConfig;

public interface ITool
{
   
     string GetToolName();
     int GetToolIndex();
     List<ModuleData> GetModuleList();
     string GetToolVersion();
    string GetBuyLink();
    string GetContactLinks();
    string GetWebsiteLink();
    string GetAboutLink();

    string GetSubTitle();
    string GetUpgradTitile();
    string GetUpgradSubTitile();
    string GetHelpLink();
    string MainHeading();

}
