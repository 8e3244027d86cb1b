/*
 * Names the sides an attack can belong to, with None as zero.
 */
namespace GameObjectCollections.Attacks
{
    public enum AttackTeams
    {
        None = 0,
        GoodGuys = 1,
        BadGuys = 2,
    }
}
