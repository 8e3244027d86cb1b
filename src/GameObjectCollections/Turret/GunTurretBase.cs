/*
 * Destructible base of a gun turret that passes its collisions and repairs to its parent object,
 * which must be a GunTurret for Repair to work. The parent can then call DamageSphereHit and
 * BaseRepair to reach the inherited DestructableObject handling that these overrides bypass.
 */
namespace GameObjectCollections.Turret
{
  using GameObjectCollections.InteractiveObjects;
  using GameObjects.Entity;
  using MadPhysicsDefinitions.Bodies;
  using System.Collections.Generic;

  public class GunTurretBase : DestructableObject
  {
    public GunTurretBase(DestructableObject BasObj)
      : base(BasObj)
    {
    }

    public override void OnCollisionBegin(PhysicsBody HitBody, GameObject GameObject, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
    {
      this.ParentObject.OnCollisionBegin(HitBody, GameObject, Info);
    }

    public void DamageSphereHit(PhysicsBody HitBody, GameObject GameObject, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
    {
      base.OnCollisionBegin(HitBody, GameObject, Info);
    }

    /// <summary>
    /// True in any mode except Initial, Destroy_B included, while IsDestroyFinal is true for
    /// Destroy_B only.
    /// </summary>
    public bool IsDestroyed
    {
      get { return this.Mode !=  DestructableObject.Modes.Initial; }
    }

    public bool IsDestroyFinal
    {
      get { return this.Mode ==  DestructableObject.Modes.Destroy_B; }
    }

    public override void Repair()
    {
      ((GunTurret)this.ParentObject).Repair();
    }
    public void BaseRepair()
    {
      base.Repair();
    }
  }
}
