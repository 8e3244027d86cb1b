/*
 * Tags each kind of game-object collection. The entity containers write this tag as one byte, so
 * each value must stay within 0 to 255 and keep its number, or stored data will load as the wrong
 * kind. No member uses the value 1.
 */
using GameObjects;
using GameObjects.EntityStorage;

namespace GameObjectCollections
{
    public enum CollectionTypes
    {
        Accessory = 0,
        Level = 2,
        Character = 3,
        CutScene = 4,
        Gun = 5,
        ProjectileAttack = 6,
        BombAttack = 7,
        DestroyableObject = 8,
        LevelPath = 9,
        Turret = 10,
        Menu = 11,
        Zombie = 12,
        EnemyWrapper = 13,
        LevelCamera = 14,
        MovingPlatform = 15,
        MasterMind = 16,
        LevelMusic = 17,
        BossZombie = 18,
        MeleeAttack = 19,
        BotBoss = 20,
        PowerUp = 21,
        ZombieSpeechBubbles = 22,
        DeathVolume = 23
    }
}
