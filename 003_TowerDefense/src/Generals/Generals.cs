/*
 * Declares an enum with four values: Njal, Richard, Rosealia and Misc.
 */
namespace Tower_Defense.Generals
{
    public enum Generals
    {
        Njal,
        Richard,
        Rosealia,
        Misc
    }
}
