/*
 * Lists achievement identifiers and the callback that reports one being reached.
 */
namespace GameObjects
{
    public enum Achievements
    {
        Smile_You_Son_Of_A,
        KillShark
    }
    public interface AchievementInterface
    {
        void AchievementReached(Achievements Achievement);
    }
}
