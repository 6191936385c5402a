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

    [Fact]
    public void Module_ids_come_from_the_index_the_index_plus_two_or_a_fixed_id()
    {
        Assert.Equal(31, new CDocumentViewer().GetModuleList()[0].ModuleId);
        Assert.Equal(37, new CPDFConverter().GetModuleList()[0].ModuleId);
        Assert.Equal(60, new CImageExtractor().GetModuleList()[0].ModuleId);
    }
}
