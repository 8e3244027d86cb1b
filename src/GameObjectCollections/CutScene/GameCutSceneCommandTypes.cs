/*
 * Numbers the kinds of cut-scene command. The values are set explicitly and skip 4.
 */
namespace GameObjectCollections.CutScene
{
    public enum GameCutSceneCommandTypes
    {
        CameraMove = 0,
        AnimateCharacter = 1,
        Sleep = 2,
        PlaySound = 3,
        DrawText = 5,
        EnableItem = 6,
        ItemMove = 7,
        Vibrate = 8,
        CameraShake = 9,
        DepthBlur = 10
    }
}
