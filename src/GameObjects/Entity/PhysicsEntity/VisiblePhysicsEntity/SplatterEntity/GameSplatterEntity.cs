/*
 * Places a Splatter effect in the scene as a visible physics entity. Its physics body is an empty
 * box sized from the splatter's radius. The splatter is drawn only in the Distortion order, at the
 * entity's position. Animate advances the splatter after the inherited connection step, and
 * Dispose frees the splatter after the physics body.
 */
using EvteLor.Definitions.MadSplatter;
using Base3DWrappers;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions.Bodies;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity
{
    public class GameSplatterEntity : GameVisiblePhysicsEntity

    {
        protected Splatter Splatter;

        public GameSplatterEntity(Splatter Splatter, GameInstance GameInstance)
            : base(GameInstance)
        {
            this.UpdateSplatter(Splatter);
        }

        /// <summary>
        /// Disposes the current body before loading the new one. The null check matters because,
        /// when called from the constructor, the base constructor has already made an empty body.
        /// The size on each axis is the radius times FloatMath.ROOT2.
        /// </summary>
        protected void UpdateSplatter(Splatter Splatter)
        {
            this.Splatter = Splatter;
            if (PhysicsBody != null)
                PhysicsBody.Dispose();
            float rot = Splatter.Radius * Utilities.FloatMath.ROOT2;


            Empty_CreationInfo CI = new Empty_CreationInfo(Vector3Class.Create(rot, rot, rot));


            PhysicsBody = GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadEmptyPhysicsBody(CI);

        }



        public Splatter GetSplatter()
        {
            return Splatter;
        }

        public void SetSplatter(Splatter Splatter)
        {
            this.UpdateSplatter(Splatter);
        }







        /// <summary>
        /// The copy shares the same Splatter instance as BaseBody.
        /// </summary>
        protected GameSplatterEntity(GameSplatterEntity BaseBody)
            : base(BaseBody)
        {
            Splatter = BaseBody.Splatter;
        }

        /// <summary>
        /// Keeps the body read from the stream rather than sizing one from the radius, since
        /// UpdateSplatter is not called here.
        /// </summary>
        public GameSplatterEntity(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance,  breader, ItemName)
        {
            Splatter = new Splatter(breader, GameInstance.RenderController);
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            Splatter.Write(bwriter);
        }








        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.SplatterEntity; }
        }


        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            Splatter.Animate(SecondsElapsed);
        }

        public void Reset()
        {
      
            Splatter.Reset();
   
        }



        public override void DrawAll(bool DrawWireFrame)
        {
            Draw(DrawOrder.Distortion);




        }

        /// <summary>
        /// The entity position is copied into the splatter before each render, so the splatter
        /// follows the body and any connection.
        /// </summary>
        public override void Draw(DrawOrder Level)
        {
            if (Level == DrawOrder.Distortion)
            {

                Splatter.Position.SetValue(Position);
                GameInstance.RenderController.RenderSplatter(Splatter);
            }
        }

        public override void Dispose()
        {

            base.Dispose();
            Splatter.Dispose(GameInstance.RenderController);

        }


        /// <summary>
        /// Only Distortion is accepted, so GetDrawableObjects puts the entry in the Lighting render
        /// level, plus the shadow level when CastsShadow holds.
        /// </summary>
        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            return DrawOrder == DrawOrder.Distortion;
        }



        public override bool IsAlphaBlended
        {
            get 
            {
                return false;
            }
        }

        public override bool IsShadowed
        {
            get
            {
                return false;
            }
        }

        public override void SetAlpha(float Alpha)
        {
        }
    }


}
