/*
 * Contract for the platform services the main loop calls: initialization, player names, game
 * saves, purchases, friend messages and controller login checks.
 */
namespace GameMainLoop
{
    public interface InitializationInterface
    {
        void BeginInitialize();
        bool Initialized { get; }
        string GetPlayerName(int ControllerIndex);
        GameSaveInterface GameSave { get; }
        void PurchaseRequest(int ControllerIndex);
        void SendFriendMessage(int ControllerIndex, string message);
        void ControllerLoginCheck(int ControllerIndex);
    }
}
