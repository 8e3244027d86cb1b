/*
 * Places a light in the scene as a physics entity whose bounding box size sets the light's shape.
 * It reads from and writes to a binary stream and loads a render mesh for its primitive (quad,
 * sphere or cube). Each Animate derives the light's position, area centre, radius, direction and
 * angle from the body's bounding dimensions and transform. For rendering it registers itself in
 * the Lighting level and draws the mesh in the Effects pass, scaled to those dimensions;
 * DrawExtras adds debug markers.
 */
using System;
using System.IO;
using Base3DWrappers;
using EvteLor.Definitions.MadLights;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions.Bodies;
using Utilities;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light
{
    public class GameLight : GamePhysicsEntity
    {
        public MadPrimitives PrimitiveType = MadPrimitives.Quad;
        /// <summary>
        /// −1 means no mesh is loaded; Init frees an existing mesh before loading a new one.
        /// </summary>
        private int MeshID = -1;
        public LightClass LightInfo;
        private AlphaMeshClass AlphaMeshClass;
        /// <summary>
        /// Static scratch copy of the bounding dimensions, shared by every GameLight and refilled
        /// at the start of each Animate.
        /// </summary>
        private static Vector3Class scaling = Vector3Class.Create();
        private ShaderInfo DebugShader;

        /// <summary>
        /// Reads the base entity, then the LightClass, then one byte for the primitive type; Write
        /// emits the same order, so the two must change together.
        /// </summary>
        public GameLight( GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName ) : base( GameInstance, breader, ItemName )
        {
            PrimitiveType = MadPrimitives.Quad;
            MeshID = -1;
            LightInfo = new LightClass( breader );
            PrimitiveType = (MadPrimitives) (breader.ReadByte());
            LightInfo.IsLocal = true;
            Init();
        }

        public GameLight( GameInstance GameInstance ) : base( GameInstance )
        {
            LightInfo = LightClass.DefaultLight;
            LightInfo.IsLocal = true;
            Init();
        }

        public GameLight( GameInstance GameInstance, LightClass LightInfo, MadPrimitives PrimitiveType ) : base( GameInstance )
        {
            this.LightInfo = LightInfo;
            LightInfo.IsLocal = true;
            this.PrimitiveType = PrimitiveType;
            Init();
        }

        public override void Write( BinaryWriter bwriter )
        {
            base.Write( bwriter );
            LightInfo.Write( bwriter );
            bwriter.Write( (byte) PrimitiveType );
        }

        /// <summary>
        /// Can be rerun after PrimitiveType changes: it frees the previous mesh, loads one for the
        /// current primitive and sets the body's aabbHack to 2.
        /// </summary>
        public void Init()
        {
            AlphaMeshClass = new AlphaMeshClass( this, float.MaxValue );
            if ( MeshID >= 0 )
            {
                GameInstance.RenderController.FreeMesh( MeshID );
            }
            MeshID = GameInstance.RenderController.LoadMesh( PrimitiveType );
            SetHackAABB();
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.Light; }
        }

        /// <summary>
        /// Copies the new size into the body's creation info and rebuilds the body. Quads force Y
        /// to equal X, spheres force Y and Z to equal X, and cubes keep all three; any other
        /// primitive throws.
        /// </summary>
        public void DebugUpdateScaling( Vector3Class Scaling )
        {
            Empty_CreationInfo bInfo = (Empty_CreationInfo) (PhysicsBody.PhysicsBodyCreationInfo);
            if ( bInfo.BoundingDimensions != Scaling )
            {
                bInfo.BoundingDimensions.SetValue( Scaling );
                switch ( PrimitiveType )
                {
                    case MadPrimitives.Quad:
                        bInfo.BoundingDimensions.Y = bInfo.BoundingDimensions.X;
                        break;
                    case MadPrimitives.Sphere:
                        bInfo.BoundingDimensions.Y = bInfo.BoundingDimensions.X;
                        bInfo.BoundingDimensions.Z = bInfo.BoundingDimensions.X;
                        break;
                    case MadPrimitives.Cube:
                        break;
                    default:
                        throw new Exception( "level; createor askuhd89" );
                }
                ReplacePhysicsBody( bInfo );
            }
        }

        public override void GetDrawableObjects( ExtendableArray<AlphaMeshClass>[] MeshLevels )
        {
            MeshLevels[(int)SceneBase.RenderLevels.Lighting].Add( AlphaMeshClass );
        }

        /// <summary>
        /// Recomputes the light parameters every frame from the box size S and the entity
        /// transform.
        /// </summary>
        public override void Animate( float SecondsElapsed )
        {
            base.Animate( SecondsElapsed );
            scaling.SetValue( ((Empty_CreationInfo) (PhysicsBody.PhysicsBodyCreationInfo)).BoundingDimensions );
            switch ( PrimitiveType )
            {
                case MadPrimitives.Sphere:
                    GetPosition( LightInfo.AreaCenter );
                    GetPosition( LightInfo.Position );

                    // Sphere: the radius is S.X and the light is centred on the entity.
                    LightInfo.AreaRadius = scaling.X;
                    LightInfo.IsDirectional = false;
                    break;
                case MadPrimitives.Cube:
                    GetPosition( LightInfo.AreaCenter );
                    GetPosition( LightInfo.Position );
                    // Cube: the radius is √2 times the largest side; for example, sides 1, 2 and 3
                    // give √18 ≈ 4.24.
                    temp = Math.Max( scaling.X, Math.Max( scaling.Y, scaling.Z ) );
                    LightInfo.AreaRadius = FloatMath.Sqrt( 2*temp*temp );

                    LightInfo.IsDirectional = false;
                    break;
                case MadPrimitives.Quad:
                    // Quad: the light sits at local point (0, 0, −S.Z/2) taken into world space
                    // and shines along local +Z. Its radius is √(Z² + X²/4) and its angle is
                    // atan(Y/Z). Example: S = (2, 1, 4) gives local point (0, 0, −2), radius √17 ≈
                    // 4.12 and angle atan(0.25) ≈ 0.245 rad.
                    tempV.SetValue( 0, 0, -scaling.Z/2 );
                    tempV.SetAs_TransformCoordinate( tempV, this.NonScaledTransform );
                    LightInfo.Position.SetValue( tempV );
                    LightInfo.AreaCenter.SetValue( tempV );
                    LightInfo.AreaRadius = FloatMath.Sqrt( scaling.Z*scaling.Z + scaling.X*scaling.X/4 );
                    // Direction is created on first use, then filled in place.
                    if ( LightInfo.Direction == null )
                        LightInfo.Direction = Vector3Class.Create();
                    tempV.SetValue( 0, 0, 1 );
                    tempV.TransformNormal( this.NonScaledTransform );
                    LightInfo.Direction.SetValue( tempV );
                    LightInfo.Angle = FloatMath.Atan( scaling.Y/scaling.Z );
                    LightInfo.IsDirectional = true;
                    break;
                default:
                    throw new Exception( "bad primitive type " + PrimitiveType );
            }
        }

        private void DrawLighting()
        {
            // The world matrix is a scale by the bounding dimensions followed by the entity
            // transform, so the unit mesh matches the box.
            tempM.SetAs_Scaling( ((Empty_CreationInfo) (PhysicsBody.PhysicsBodyCreationInfo)).BoundingDimensions );
            tempM.SetAs_Multiply( tempM, this.NonScaledTransform );
            GameInstance.RenderController.RenderLight( MeshID, LightInfo, tempM );
        }


        /// <summary>
        /// Draws the physics outline in red, then small yellow spheres at scale 0.1 at Position and
        /// AreaCenter. The debug shader is built on the first call and reused afterwards.
        /// </summary>
        public override void DrawExtras( bool DrawPhysics, bool DrawBones, bool DrawWireFrame )
        {
            tempC.SetAs_Red();
            ((EmptyPhysicsBody) PhysicsBody).DrawPhysics( GameInstance.RenderController, tempC, true, PrimitiveType );

            if ( DebugShader == null )
            {
                DebugShader = new ShaderInfo();
                DebugShader.Effect = StandardShaders.ColorOnly;
                DebugShader.LightingOn = false;
                DebugShader.MaterialStruct.Ambient.SetAs_Yellow();
                DebugShader.MeshPrimitive = MadPrimitives.Sphere;
                DebugShader.Initialize( GameInstance.RenderController );
            }
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling( .1f );
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation( LightInfo.Position );
            tempM.SetAs_Multiply( GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2 );
            GameInstance.RenderController.Render( DebugShader, tempM );

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling( .1f );
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation( LightInfo.AreaCenter );
            tempM.SetAs_Multiply( GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2 );
            GameInstance.RenderController.Render( DebugShader, tempM );
        }

        public override void DrawAll( bool DrawWireFrame )
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        /// <summary>
        /// Only the Effects pass is accepted; any other level throws.
        /// </summary>
        public override void Draw( DrawOrder Level )
        {
            if ( Level != DrawOrder.Effects )
                throw new Exception();
            DrawLighting();
        }

        private void SetHackAABB()
        {
            ((EmptyPhysicsBody) PhysicsBody).aabbHack = 2f;
        }
    }
}
