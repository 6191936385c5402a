/*
 * Chooses which ITool GetToolObject hands out: each call returns a new CXpsConverter.
 */
namespace ApplicationConfig;

public class GetObject
{
    public static ITool GetToolObject()
    {
        

        return new CXpsConverter();
    }
}
