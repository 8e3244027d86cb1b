
namespace GameObjects
{
    // Implement this interface in the class you wish to
    // Vibrate with
    public interface VibrateInterface
    {
        // Specify a controller and the intensity of the vibrations
        void Vibrate(int ControllerIndex, VibroClass VibroClass);
    }

    // The priority levels of vibrations
    public enum VibroPriority
    {
        Low = 0, Mid, High, Always,
        /// <summary>
        /// These aliases share values with the levels above, except VeryLowPriority, which is -1
        /// and ranks below Low.
        /// </summary>
        VeryLowPriority = Low - 1, LowPriority = Low, HighPriority = High, Critical_1 = Always
    };
}
