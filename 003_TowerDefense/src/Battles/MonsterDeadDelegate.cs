/*
 * Declares a void callback type named monsterdeaddelegate that takes one Monster.
 */
namespace Tower_Defense.Battles
{
    public delegate void monsterdeaddelegate(Monster monster);
}
