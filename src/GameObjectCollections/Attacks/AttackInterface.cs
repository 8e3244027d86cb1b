/*
 * Exposes an attacker's power and the team its attack belongs to.
 */
namespace GameObjectCollections.Attacks
{
    public interface AttackInterface
    {
        int AttackPower { get; }
        AttackTeams AttackTeam { get; }
    }
}
