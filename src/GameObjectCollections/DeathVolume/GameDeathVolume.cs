/*
 * Collection that wraps a single empty physics volume as a kill zone. It holds flags for always
 * killing and for killing in the air, plus an optional spawn point name. Both constructors end in
 * Init, which renames the item and switches the volume's body to flag-only collision detection.
 */
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using System.IO;
using Utilities;

namespace GameObjectCollections.DeathVolume
{
    public class GameDeathVolume : BaseCollection
    {
        public string SpawnPoint;
        public bool AlwaysKill = true, DeathInAir = true;

        public GameDeathVolume(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            DeathInAir = breader.ReadBoolean();
            AlwaysKill = breader.ReadBoolean();
            // A presence flag comes before the spawn point, so a volume saved without one reads
            // back with SpawnPoint null.
            if (breader.ReadBoolean())
                SpawnPoint = breader.ReadString();
            Init();
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(DeathInAir);
            bwriter.Write(AlwaysKill);
            // Null and empty both write false, so an empty name reads back as null.
            if (string.IsNullOrEmpty(SpawnPoint))
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                bwriter.Write(SpawnPoint);
            }
        }
        public GameDeathVolume(GameInstance GameInstance, GameEmptyPhysicsVolume Volume)
            : base(GameInstance)
        {
            AddObject_Instant(Volume);
            Init();
        }
        public void Init()
        {
            ItemName.Name = "deathvolume";
            // Requires the first collection node to be a physics entity, since its body's
            // collision mode is set here.
            CollectionNodes[0].AsPhysicsEntity.PhysicsBody.CollisionMode = CollisionModes.FlagDetection;
        }
        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.DeathVolume; }
        }
        protected GameEmptyPhysicsVolume PhysicsVolume
        {
            get { return (GameEmptyPhysicsVolume)CollectionNodes[0]; }
        }
    }
}
