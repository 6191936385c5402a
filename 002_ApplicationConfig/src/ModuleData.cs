/*
 * Name-and-id pair that each tool's GetModuleList wraps in a one-entry list.
 */
namespace ApplicationConfig;

public class ModuleData
{
    public string ModuleName { get; set; }
    public int ModuleId { get; set; }
}
