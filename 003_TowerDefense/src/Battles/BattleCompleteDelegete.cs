/*
 * Declares a void callback type that takes one BattleInformation argument.
 */
namespace Tower_Defense.Battles
{
    public delegate void BattleCompleteDelegete(BattleInformation battleInformation);
}
