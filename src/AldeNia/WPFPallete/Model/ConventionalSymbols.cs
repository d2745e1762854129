/*
 * Declares an empty internal class with no members, state or behavior.
 */
namespace AldeNia.WPFPallete.Model
{
    class ConventionalSymbols
    {
    }
}
