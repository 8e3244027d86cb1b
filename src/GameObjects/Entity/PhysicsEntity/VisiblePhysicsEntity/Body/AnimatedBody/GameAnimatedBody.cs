/*
 * Builds a skeletal, animated physics body. The loading constructor reads bone frames, an
 * animation collection, bone names and shaders from a binary stream, then wraps the frames and
 * shaders in a NeoBotRender and gives the frames to a LayeredController that writes the bone
 * matrices. Each Animate call lets the controller pose the bones, then moves the connection and
 * damage spheres to follow their bones. Drawing combines MeshTransform with NonScaledTransform
 * into RenderTempM under a lock and passes it to the renderer. Write must emit fields in exactly
 * the order that constructor reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MadPhysicsDefinitions.Bodies;
using Utilities;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using Base3DWrappers;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody
{
    public partial class GameAnimatedBody : GameBody
    {
        #region Variables & Properties

        /// <summary>
        /// Set by SetRenderWorld once RenderTempM holds a fresh world matrix; while it is true,
        /// Draw and FurRender reuse that matrix and GetRenderPosition reads its translation instead
        /// of Position.
        /// </summary>
        bool NewWorldUpdate;

        bool aniTest;

        /// <summary>
        /// World matrix for rendering (MeshTransform times NonScaledTransform); it is also the lock
        /// object that keeps its value and NewWorldUpdate consistent between threads.
        /// </summary>
        MatrixClass RenderTempM = MatrixClass.Create();

        public bool Paused = false;


        /* RUNTIME UPDATE MANAGEMENT */
        Vector3Class[] extraBoneRotations; //will be assigned new values each frame if AnimationController enables them.


        /// <summary>
        /// Scratch outputs for DecomposeSRTMatrix in Animate, reused for every bone so no vectors
        /// are created per frame.
        /// </summary>
        Vector3Class tempTrans = Vector3Class.Create();
        Vector3Class tempRot = Vector3Class.Create();
        Vector3Class tempScale = Vector3Class.Create();


        /// <summary>
        /// Shared with bodies made by the copy constructor, and released through DecrReference in
        /// Dispose.
        /// </summary>
        protected AnimationCollection AnimationCollection;
        protected NeoBotRender BotRender;
        protected LayeredController AniController;
        protected string[] boneNames;
        public string[] BoneNames
        {
            get
            {
                return boneNames;
            }
        }

        /// <summary>
        /// Bone frames owned by BotRender; an entry is null when the stream marked that bone as
        /// absent, so every loop over them checks for null.
        /// </summary>
        protected BotFrame[] RenderFrames
        {
            get
            {
                return BotRender.BoneFrames;
            }
        }

        public BotFrame[] DebugRenderFrames
        {
            get
            {
                return BotRender.BoneFrames;
            }
        }



        public ShaderInfo[] Shaders
        {
            get
            {
                return BotRender.Shaders;
            }
        }

        #endregion

        /* New Game Objects */
        protected GameAnimatedBody(GameInstance MojiWorldInstance)
            : base(MojiWorldInstance)
        {

            // Each constructor seeds one slot in both wrap lists so the single-delegate overloads
            // can overwrite index 0 instead of adding entries.
            SingleTimeEventWrap.Add(null); //for background animation with TimeEvent
            SingleEventTimeWrap.Add(0); //for background animation with TimeEvent
        }

        /// Provides a new GameObject with a pointer to the same animation Data.
        protected GameAnimatedBody(GameAnimatedBody Base)
            : base(Base)
        {
            // These are shared references, so renderer, controller and bone state are common to
            // the original and the new body.
            AnimationCollection = Base.AnimationCollection;

            BotRender = Base.BotRender;
            AniController = Base.AniController;

            boneNames = Base.boneNames;

            SingleTimeEventWrap.Add(null); //for background animation with TimeEvent
            SingleEventTimeWrap.Add(0); //for background animation with TimeEvent

        }



        /* Game Object Loading */
        public GameAnimatedBody(GameInstance MojiWorldInstance, BinaryReader breader, EntityNameStruct ItemName) : base(MojiWorldInstance, breader, ItemName)
        {
            // Stream layout: frame count, then for each frame a presence flag followed by the
            // frame if true, then the animation collection, the bone-name array, the shader count
            // and each shader.
            int RenderFramesLength = breader.ReadInt32();

            /*We don't want to change the number of Render Frames once loaded!*/
            BotFrame[] RenderFrames = new BotFrame[RenderFramesLength];
            for (int a = 0; a < RenderFrames.Length; a++)
            {
                bool ExistsCheck = breader.ReadBoolean();
                if (ExistsCheck)
                {
                    RenderFrames[a] = new BotFrame(breader);
                }
                else
                {
                    RenderFrames[a] = null;
                }
            }
            // LoadCollection gets true in the position where PreLoadCollections passes its IncrRef
            // flag; Dispose balances it with DecrReference.
            AnimationCollection = AnimationCollection.LoadCollection(new AnimationCollection(breader), this.ItemName, InheritedItemName, MojiWorldInstance, true);

            boneNames = SerialUtilities.ReadStringArray(breader);

            int ShadersLength = breader.ReadInt32();
            ShaderInfo[] Shaders = new ShaderInfo[ShadersLength];
            string SharedName = null;
            for (int a = 0; a < Shaders.Length; a++)
            {
                // With ShareEffects on, shader a gets the item name string followed by its index
                // (index 2 appends "2"); otherwise SharedName stays null.
                if (ShareEffects) SharedName = ItemName.GetString() + a;

                Shaders[a] = new ShaderInfo(MojiWorldInstance.RenderController, breader, true, SharedName);


            }

            BotRender = new NeoBotRender(RenderFrames, Shaders);
            // The controller is sized by the number of bone names, not by the frame count, and
            // writes its results into the same frames the renderer draws.
            AniController = new LayeredController(AnimationCollection, boneNames.Length, AnimationCollection.DefaultAnimation, RenderFrames, this);



            this.PhysicsBody.PhysicsType = (int)PhysicsTypes.Character;

            SingleTimeEventWrap.Add(null); //for background animation with TimeEvent
            SingleEventTimeWrap.Add(0); //for background animation with TimeEvent


        }



        /* Game Object Saving */
        public override void Write(BinaryWriter bwriter)
        {
            // The base data comes first, because the loading constructor runs the base constructor
            // before reading the frames.
            base.Write(bwriter);



            bwriter.Write(RenderFrames.Length);
            for (int a = 0; a < RenderFrames.Length; a++)
            {
                if (RenderFrames[a] == null)
                {
                    bwriter.Write(false);
                }
                else
                {
                    bwriter.Write(true);


                    RenderFrames[a].Write(bwriter);
                }
            }

            AnimationCollection.Write(bwriter);






            SerialUtilities.Write(bwriter, boneNames);

            bwriter.Write(Shaders.Length);
            for (int a = 0; a < Shaders.Length; a++)
            {
                Shaders[a].Write(bwriter);
            }
        }






        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.AnimatedBody; }
        }















        /* Render Functions */




        public override void DrawAll(bool DrawWireFrame)
        {
            // Draws all four levels in order, each with SelectedMesh -1, the same value the
            // single-level Draw override uses.
            Draw(DrawWireFrame, -1, DrawOrder.Initial);
            Draw(DrawWireFrame, -1, DrawOrder.FurBehind);
            Draw(DrawWireFrame, -1, DrawOrder.AlphaSort);
            Draw(DrawWireFrame, -1, DrawOrder.PostRender);
        }




        /// <summary>
        /// Computes the render matrix ahead of drawing and flags it, so the next Draw calls skip
        /// the multiplication.
        /// </summary>
        public void SetRenderWorld()
        {
            lock (RenderTempM)
            {
                RenderTempM.SetAs_Multiply(MeshTransform, NonScaledTransform);
                NewWorldUpdate = true;
            }
        }


        public override void SetNonScaledTransform(MatrixClass Value)
        {
            base.SetNonScaledTransform(Value);

            // A new transform marks every shader's world data as needing an update.
            for (int a = 0; a < Shaders.Length; a++)
            {
                Shaders[a].WorldUpdate = true;
            }
        }

        static Vector3Class RenderTempV = Vector3Class.Create();

        /// <summary>
        /// Returns the translation of the precomputed render matrix if SetRenderWorld has run,
        /// otherwise the body's Position.
        /// </summary>
        public void GetRenderPosition(Vector3Class Result)
        {
            lock (RenderTempM)
            {
                if (NewWorldUpdate) RenderTempM.GetTranslation(Result);
                else Result.SetValue(this.Position);
            }
        }


        public override void Draw(DrawOrder Level)
        {
            aniTest = false;
            Draw(false, -1, Level);
        }




        /// <summary>
        /// Any shader with Fur_Textures &gt;= 0 sends the whole body through FurRender with the
        /// first such shader, returning before the normal draw and before the update flags below
        /// are changed.
        /// </summary>
        public void Draw(bool DrawWireFrame, int SelectedMesh, DrawOrder Level)
        {

            foreach (ShaderInfo WorkingShader in Shaders)
            {
                if (WorkingShader.Fur_Textures >= 0)
                {
                    this.FurRender(WorkingShader, DrawWireFrame, SelectedMesh, Level);

                    return;
                }
            }

            // The matrix is rebuilt here only when SetRenderWorld has not supplied one.
            lock (RenderTempM)
            {
                if (!NewWorldUpdate)
                    RenderTempM.SetAs_Multiply(MeshTransform, NonScaledTransform);
            }





            /* Actual Game Object Render */
            BotRender.Draw(this.GameInstance.RenderController, RenderTempM, SelectedMesh, DrawWireFrame, 0, Level);



            // After drawing, only shaders belonging to this level get their flags reset. A static
            // body (Mass <= 0, not connected, not sharing effects) keeps WorldUpdate on only when
            // AlwaysUpdateShader is set; any other body always gets true. The other flags follow
            // AlwaysUpdateShader, so with it false a MaterialUpdate set by ReddoFreddo is cleared
            // after one draw.
            for (int a = 0; a < Shaders.Length; a++)
            {
                ShaderInfo tempShader = Shaders[a];

                if (tempShader.AlphaSort == Level)
                {


                    tempShader.WorldUpdate = (PhysicsBody.Mass <= 0 && this.IsConnected == false && ShareEffects==false) ? AlwaysUpdateShader : true;

                    bool Override = AlwaysUpdateShader;
                    tempShader.TextureUpdate = Override;
                    tempShader.MaterialUpdate = Override;
                    tempShader.ExtrasUpdate = Override;
                    tempShader.AlphaUpdate = Override;
                    tempShader.InitialBoneUpdate = Override;
                    tempShader.DepthTextureUpdate = Override;


                }
            }



        }





        /// <summary>
        /// A fur shader is drawn as shells: every pass of the shader is one layer of the fur.
        /// </summary>
        private void FurRender(ShaderInfo FurShader, bool DrawWireFrame, int SelectedMesh, DrawOrder Level)
        {
            // Uses the same rule as Draw: RenderTempM is recomputed unless SetRenderWorld already
            // filled it.
            lock (RenderTempM)
            {
                if (!NewWorldUpdate)
                    RenderTempM.SetAs_Multiply(MeshTransform, NonScaledTransform);
            }

            // BotRender is drawn once per pass index, so a shader with 8 passes gives draws 0 to 7
            // with the same matrix.
            for (int Pass = 0; Pass < FurShader.TotalPasses; Pass++)
            {
                BotRender.Draw(this.GameInstance.RenderController, RenderTempM, SelectedMesh, DrawWireFrame, Pass, Level);
            }
        }

        public override void DrawExtras(bool DrawPhysics, bool DrawBones, bool DrawWireFrame)
        {
            // -1 is passed as the selected bone.
            DrawExtras(DrawPhysics, DrawBones, DrawWireFrame, -1);
        }

        /* To be used for DEBUGGING only!*/
        public void DrawExtras(bool DrawPhysics, bool DrawBones, bool DrawWireFrame, int SelectedBone)
        {
            base.DrawExtras(DrawPhysics, DrawBones, DrawWireFrame);

            if (DrawBones)
            {
                // Bone drawing always recomputes RenderTempM from PhysicsBody.NonScaledTransform,
                // ignoring NewWorldUpdate.
                this.RenderTempM.SetAs_Multiply(MeshTransform, PhysicsBody.NonScaledTransform);

                // Bone markers scale with the body, e.g. a bounding radius of 2 gives size 0.1.
                float Size = PhysicsBody.BoundingRadius / 20f;
                BotRender.DebugDrawBones(this.GameInstance.RenderController, RenderTempM, SelectedBone, Size);
            }











        }




        /// <summary>
        /// Largest pass count among the shaders, never below 1, even when there are no shaders.
        /// </summary>
        private int TotalPasses
        {
            get
            {
                int Result = 1;
                foreach (ShaderInfo Shader in Shaders)
                {
                    Result = Math.Max(Result, Shader.TotalPasses);
                }
                return Result;
            }
        }






        /* Runtime Game Object Updates & Management */

        public override void Animate(float SecondsElapsed)
        {
            this.aniTest = true;
            // A disabled body skips the base update, the bone update and the sphere update.
            if (!Enabled)
            {
                return;
            }
            base.Animate(SecondsElapsed);



            /* Bone updates */
            if (!Paused)
            {
                // The controller starts from an identity matrix; Disposed is checked after the
                // call so the frame loop never runs on a body disposed during it.
                tempM.SetAs_Identity();
                AniController.Animate(SecondsElapsed, tempM);
                if (Disposed)
                {
                    return;
                }
            }





            //updates all object space connections
            for (int a = 0; a < RenderFrames.Length; a++)
            {
                // This loop also runs while Paused, so the spheres keep following the last bone
                // pose.
                if (RenderFrames[a] == null) continue;
                /* Entity connections */
                if (RenderFrames[a].connectionIndex >= 0)
                {


                    // World transform of the bone. Scale is discarded by decomposing and then
                    // rebuilding only the rotation (yaw, pitch, roll) followed by the translation.
                    tempM.SetAs_Multiply(RenderFrames[a].CombinedTransformationMatrix, MeshTransform, NonScaledTransform);
                    MatrixUtilities.DecomposeSRTMatrix(tempM, tempScale, tempRot, tempTrans);
                    Rotation.GetYawPitchRollMatrix(tempRot, tempM);


                    GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Translation(tempTrans);
                    ConnectionSpheres[RenderFrames[a].connectionIndex].ConnectionTransform.SetAs_Multiply(tempM, GlobalTempValues.AnimateThread.TempMatrix_1);
                }

                /*update damage radius spheres */
                if (RenderFrames[a].damageIndex >= 0)
                {


                    // Same scale-free rebuild as for connections, but the result is given to the
                    // damage sphere's NonScaledTransform.
                    tempM.SetAs_Multiply(RenderFrames[a].CombinedTransformationMatrix, MeshTransform, NonScaledTransform);
                    MatrixUtilities.DecomposeSRTMatrix(tempM, tempScale, tempRot, tempTrans);
                    Rotation.GetYawPitchRollMatrix(tempRot, tempM);


                    GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Translation(tempTrans);
                    tempM.SetAs_Multiply(tempM, GlobalTempValues.AnimateThread.TempMatrix_1);
                    DamageSpheres[RenderFrames[a].damageIndex].NonScaledTransform = tempM;
                }
            }
        }



        /// <summary>
        /// Copies the bone's combined matrix without MeshTransform and NonScaledTransform applied,
        /// unlike the sphere updates in Animate; an index whose frame loaded as null throws.
        /// </summary>
        public void GetBoneTransform(int BoneIndex, MatrixClass Result)
        {
            Result.SetValue(RenderFrames[BoneIndex].CombinedTransformationMatrix);
        }



        public void GetBonePosition(int BoneIndex, Vector3Class Result)
        {
            // Overwrites the shared tempM, so this must not run while another method is using
            // tempM.
            GetBoneTransform(BoneIndex, tempM);
            tempM.GetTranslation(Result);
        }






        public Vector3Class[] ExtraBoneRotations
        {
            get
            {
                // The array is created on first access, so callers always get a usable array.
                InitExtraBoneRotations(); //necessary for direct render transform changes or direct calculations on BoneFrame matricies
                return extraBoneRotations;
            }
        }

        /// <summary>
        /// Runs once: it creates one zero rotation per frame slot, including null slots, and
        /// registers the array with the controller; later calls do nothing.
        /// </summary>
        public void InitExtraBoneRotations()
        {
            if (extraBoneRotations == null)
            {
                extraBoneRotations = new Vector3Class[RenderFrames.Length];
                for (int a = 0; a < RenderFrames.Length; a++)
                {
                    extraBoneRotations[a] = Vector3Class.Create(0, 0, 0);
                }


                AniController.SetExtraBoneRotations(extraBoneRotations);
            }
        }

        public void ClearAnimationCache()
        {
            AnimationCollection.ClearAnimationCache();
        }

        public void LoadAnimation(EntityNameStruct AnimationName)
        {
            AniController.LoadAnimation(AnimationName);
        }

        public void LoadBackgroundAnimation(EntityNameStruct AnimationName, float MergeTime, bool KillFG, float StartOffset, float EndOffset, float SpeedTweak)
        {
            // Null lists mean no time events for this background animation.
            AniController.ReplaceLoopingAnimationSet(AnimationName, MergeTime, StartOffset, EndOffset, SpeedTweak, KillFG, null, null);

        }

        /// <summary>
        /// These single-entry lists are reused across calls: the single-delegate overloads
        /// overwrite slot 0 and pass the same list objects each time.
        /// </summary>
        List<ForegroundAnimationTimeDelegateF> SingleTimeEventWrap = new List<ForegroundAnimationTimeDelegateF>();
        List<float> SingleEventTimeWrap = new List<float>();

        public void LoadBackgroundAnimation(EntityNameStruct AnimationName, float MergeTime, bool KillFG, float StartOffset, float EndOffset, float SpeedTweak, ForegroundAnimationTimeDelegateF TimeEvent, float EventTime)
        {
            SingleTimeEventWrap[0] = TimeEvent;
            SingleEventTimeWrap[0] = EventTime;
            AniController.ReplaceLoopingAnimationSet(AnimationName, MergeTime, StartOffset, EndOffset, SpeedTweak, KillFG, SingleTimeEventWrap, SingleEventTimeWrap);

        }
        
        public void LoadBackgroundAnimation(EntityNameStruct AnimationName, float MergeTime, bool KillFG, float StartOffset, float EndOffset, float SpeedTweak, List<ForegroundAnimationTimeDelegateF> TimeEvent, List<float> EventTime)
        {
            AniController.ReplaceLoopingAnimationSet(AnimationName, MergeTime, StartOffset, EndOffset, SpeedTweak, KillFG, TimeEvent, EventTime);

        }



        public void LoadForegroundAnimation(EntityNameStruct AnimationName, float ToFGMergeTime, float FromFGMergeTime, List<ForegroundAnimationTimeDelegateF> TimeEvent, List<float> EventTime, float StartOffset, float EndOffset, float SpeedTweak, bool KillFG)
        {
            // Foreground animations always play forward.
            AniController.AddNonLooopingAnimationSet(AnimationName, AnimationDirections.forward, ToFGMergeTime, FromFGMergeTime, TimeEvent, EventTime, StartOffset, EndOffset, SpeedTweak, KillFG);
        }

        public void LoadForegroundAnimation(EntityNameStruct AnimationName, float ToFGMergeTime, float FromFGMergeTime, ForegroundAnimationTimeDelegateF TimeEvent, float EventTime, float StartOffset, float EndOffset, float SpeedTweak, bool KillFG)
        {
            SingleTimeEventWrap[0] = TimeEvent;
            SingleEventTimeWrap[0] = EventTime;

            // Goes through the list overload using the one-slot wrap lists filled above.
            LoadForegroundAnimation(AnimationName, ToFGMergeTime, FromFGMergeTime, SingleTimeEventWrap, SingleEventTimeWrap, StartOffset, EndOffset, SpeedTweak, KillFG);


        }

        public void LoadForegroundAnimation(EntityNameStruct AnimationName, float ToFGMergeTime, float FromFGMergeTime, float StartOffset, float EndOffset, float SpeedTweak, bool KillFG)
        {
            // Forwards null for both event lists, so no time events are attached.
            LoadForegroundAnimation(AnimationName, ToFGMergeTime, FromFGMergeTime, (List<ForegroundAnimationTimeDelegateF>)null, (List<float>)null, StartOffset, EndOffset, SpeedTweak, KillFG);
        }

        public float ForegroundAnimationTime
        {
            get
            {
                // The foreground properties query controller layer 1, the background ones layer 0.
                return AniController.AnimationTime(1);
            }
        }
        public float ForegroundAnimationDuration
        {
            get
            {
                return AniController.AnimationDuration(1);
            }
        }
        public float ForegroundAnimationRemainingTime
        {
            get
            {
                return AniController.AnimationRemainingTime(1);
            }
        }
        public float BackgroundAnimationTime
        {
            get
            {
                return AniController.AnimationTime(0);
            }
        }
        public float BackgroundAnimationDuration
        {
            get
            {
                return AniController.AnimationDuration(0);
            }
        }
        public float BackgroundAnimationRemainingTime
        {
            get
            {
                return AniController.AnimationRemainingTime(0);
            }
        }





        
        //no need for a dictionary-every Game Object get's its own instantiations Layered Controller

        public void UpdateBackGroundSpeedTweak(float SpeedTweak)
        {
            // Changes only the speed of layer 0, the layer the background properties read.
            AniController.UpdateSpeedTweak(0, SpeedTweak);
        }








        public override void Dispose()
        {
            // Frames and shaders are freed through the render controller, the controller is
            // disposed, and finally the collection reference taken at load is released.
            base.Dispose();


            foreach (BotFrame DoBone in RenderFrames)
            {
                if (DoBone != null) DoBone.Dispose(this.GameInstance.RenderController);
            }

            foreach (ShaderInfo DoShader in Shaders)
            {
                DoShader.Dispose(this.GameInstance.RenderController);
            }


            AniController.Dispose();


            AnimationCollection.DecrReference();



        }












        /* Serialisation */


        public NeoAnimation InitialiseSingleAnimation(string AnimationName, string SourceFileName)
        {
            // Parses one animation from a source file, matching its bones through a BoneOrganiser
            // built from this body's bone names and frames; the result is returned but not added
            // to AnimationCollection here.
            Serial.Loading.NeoParser p = new Serial.Loading.NeoParser(AnimationName, SourceFileName);

            var b = new Serial.Loading.BoneOrganiser(this.BoneNames, this.RenderFrames);



            p.Parse(b, DebugRenderFrames);









            return p.Result;
        }



        public NeoAnimation DebugDefaultAnimation
        {
            get
            {
                return AnimationCollection.DefaultAnimation;
            }
            set
            {
                // Changes the default on the collection itself, which every body sharing that
                // collection sees.
                AnimationCollection.DefaultAnimation = value;
            }
        }























        /// <summary>
        /// True when any shader is sorted into this draw level; false when there are no shaders.
        /// </summary>
        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            foreach (ShaderInfo Shader in Shaders)
            {
                if (Shader.AlphaSort == DrawOrder) return true;
            }

            return false;
        }

        public override bool IsAlphaBlended
        {
            get
            {
                foreach (ShaderInfo Shader in Shaders)
                {
                    // An AlphaTest of 0 or more counts as blended, so after SetAlpha this always
                    // returns true for a body with shaders.
                    if (Shader.AlphaTest >= 0)
                    {
                        return true;
                    }
                }
                return false;
            }

        }


        public override bool IsShadowed
        {
            get
            {
                foreach (ShaderInfo WorkingShader in Shaders)
                {
                    if (WorkingShader.ShadowIntensity > 0) return true;
                }
                return false;

            }
        }


        /// <summary>
        /// Applies the alpha to every shader and sets AlphaTest to 0, which switches IsAlphaBlended
        /// on.
        /// </summary>
        public override void SetAlpha(float Alpha)
        {
            foreach (ShaderInfo WorkingShader in Shaders)
            {
                WorkingShader.Alpha = Alpha;
                WorkingShader.AlphaTest = 0;
            }
        }



        public NeoAnimation GetAnimationInfo(EntityNameStruct Name)
        {
            return AniController.GetAnimationInfo(Name);
        }

        public void SwitchMesh(int Index, string NewMeshName)
        {
            BotRender.SwitchMesh(this.GameInstance.RenderController, Index, NewMeshName);
        }


        public void SwitchTexture(int Index, string NewTextureName)
        {
            BotRender.SwitchTexture(this.GameInstance.RenderController, Index, NewTextureName);
        }






        /* Referenced Data Methods */

        bool ReddoFreddoOn = false;

        /// <summary>
        /// Per-shader green and blue bytes saved while ReddoFreddo is on, so they can be restored
        /// later.
        /// </summary>
        byte[] ReddoFreddo_AG = null;
        byte[] ReddoFreddo_AB = null;
        byte[] ReddoFreddo_DG = null;
        byte[] ReddoFreddo_DB = null;

        public override void ReddoFreddo(bool RedOn)
        {
            // The early return stops a second call with true from overwriting the saved bytes with
            // the zeros it set before.
            if (ReddoFreddoOn == RedOn) return;
            ReddoFreddoOn = RedOn;
            // The arrays are created on the first call, sized to the shader count, and kept
            // afterwards.
            if (ReddoFreddo_AB == null)
            {
                ReddoFreddo_AB = new byte[Shaders.Length];
                ReddoFreddo_AG = new byte[Shaders.Length];

                ReddoFreddo_DB = new byte[Shaders.Length];
                ReddoFreddo_DG = new byte[Shaders.Length];
            }

            for (int a = 0; a < Shaders.Length; a++)
            {
                // On: saves the green and blue of ambient and diffuse, then sets them to 0 and
                // keeps red. Off: restores the saved bytes.
                if (RedOn)
                {
                    ReddoFreddo_AG[a] = Shaders[a].MaterialStruct.Ambient.G;
                    ReddoFreddo_AB[a] = Shaders[a].MaterialStruct.Ambient.B;
                    ReddoFreddo_DG[a] = Shaders[a].MaterialStruct.Diffuse.G;
                    ReddoFreddo_DB[a] = Shaders[a].MaterialStruct.Diffuse.B;
                    Shaders[a].MaterialStruct.Ambient.SetValue(Shaders[a].MaterialStruct.Ambient.R, 0, 0);
                    Shaders[a].MaterialStruct.Diffuse.SetValue(Shaders[a].MaterialStruct.Diffuse.R, 0, 0);
                }
                else
                {
                    Shaders[a].MaterialStruct.Ambient.SetValue(Shaders[a].MaterialStruct.Ambient.R, ReddoFreddo_AG[a], ReddoFreddo_AB[a]);
                    Shaders[a].MaterialStruct.Diffuse.SetValue(Shaders[a].MaterialStruct.Diffuse.R, ReddoFreddo_DG[a], ReddoFreddo_DB[a]);
                }
                // Flags the change so the next draw sends the new material; Draw may clear the
                // flag afterwards.
                Shaders[a].MaterialUpdate = true;
            }
        }


        public string DamageSphereSearch(PhysicsBody PhysicsBody)
        {
            for (int a = 0; a < DamageSpheres.Length; a++)
            {
                // DamageSpheres and DamageSphereNames are parallel arrays; a body that is not
                // found gives null here, while GetDamageSphere throws for an unknown name.
                if (DamageSpheres[a] == PhysicsBody) return DamageSphereNames[a];
            }
            return null;
        }

        public PhysicsBody GetDamageSphere(string Name)
        {
            for (int a = 0; a < DamageSphereNames.Length; a++)
            {
                if (DamageSphereNames[a] == Name)
                    return DamageSpheres[a];
            }
            throw new Exception("Bad Damage Sphere Name : " + Name);
        }

        public PhysicsBody[] DebugDamageSpheres
        {
            get
            {
                return DamageSpheres;
            }
        }


        #region External Public Animate

        public void ImportAnimationState(GameAnimatedBody otherBody)
        {
            // Loops over this body's frame count and copies only bones present in both bodies, so
            // the other body needs at least as many frames.
            for (int a = 0; a < RenderFrames.Length; a++)
            {
                if (this.RenderFrames[a] != null && otherBody.RenderFrames[a] != null)
                    this.RenderFrames[a].SetCombinedTransformationMatrix(otherBody.RenderFrames[a].CombinedTransformationMatrix);
            }

            this.AniController.ImportAnimationState(otherBody.AniController);
            // The visibility result is copied as well as the pose and controller state.
            this.VisibleCheckResult = otherBody.VisibleCheckResult;
        }

        #endregion

        /* Debugging Code */

        public string GetMeshName(int index)
        {
            return Shaders[index].MeshName;
        }

        public string GetTextureName(int index)
        {
            return Shaders[index].TextureName;
        }




        #region DEBUGGING AND ANTIZONE

        public void SetAnimationSpeedTweak(float SpeedTweak)
        {
            AniController.SetAnimationSpeedTweak(SpeedTweak);
        }

        public void EnableAnimationThreadOverride()
        {
            AniController.EnableAnimationThreadOverride();
        }


        public void EnableExtraRenderBoneMatrices()
        {
            AniController.EnableExtraRenderBoneMatrices();
        }


        public void ClearForegroundAnimationCallbacks()
        {
            AniController.ClearForegroundAnimationCallbacks();
        }

        #endregion

    }
}
