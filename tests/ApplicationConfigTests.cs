/*
 * Checks that the factory hands back the XPS converter tool with index 57 and exactly one module,
 * whose ID is 57 and whose name matches the tool's.
 */
using ApplicationConfig;

namespace DocumentViewer.Tests;

public class ApplicationConfigTests
{
    [Fact]
    public void The_shipped_tool_is_the_xps_converter_with_one_module_57()
    {
        ITool tool = GetObject.GetToolObject();

        Assert.IsType<CXpsConverter>(tool);
        Assert.Equal(57, tool.GetToolIndex());
        ModuleData module = Assert.Single(tool.GetModuleList());
        Assert.Equal(57, module.ModuleId);
        Assert.Equal(tool.GetToolName(), module.ModuleName);
    }
}
