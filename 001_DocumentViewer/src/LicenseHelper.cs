// Document_Viewer/LicenseHelper.cs
using LicenseApi;

public static class LicenseHelper
{
    /// <summary>
    /// Builds a license controller from the configured tool index and name and returns its status.
    /// Any exception, whether from config or from the license library, is turned into
    /// ToolVersion.NONE, so callers need no error handling.
    /// </summary>
    public static ToolVersion GetCurrentToolVersion(int nDemoDays = 15)
    {
        try
        {
            var licenseController = new LicenseController(
                ApplicationConfig.GetObject.GetToolObject().GetToolIndex(),
                ApplicationConfig.GetObject.GetToolObject().GetToolName());
            return licenseController.GetLicenceStatus(nDemoDays);
        }
        catch
        {
            return ToolVersion.NONE;
        }
    }
}
