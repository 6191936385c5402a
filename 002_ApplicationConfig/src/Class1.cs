/*
 * Declares an empty public class with no members or behavior.
 */
namespace ApplicationConfig;

public class Class1
{
}
