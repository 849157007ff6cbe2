/*
 * Declares a void callback type that takes the Monster it reports.
 */
namespace Tower_Defense.Battles
{
    public delegate void MonsterSurvivedDelegate(Monster monster);
}
