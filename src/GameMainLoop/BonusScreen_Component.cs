/*
 * Shows a bonus-mode banner over the game scene: a textured plane slides in along one of four
 * randomly chosen directions, holds, then slides back out the same way before Finished turns true.
 * Init loads one texture for each named BonusModes value and sets up the flat-textured plane
 * shader. Begin(BonusModes) must run before rendering, because it picks the texture, resets the
 * timer and chooses the direction. Animate advances the shared Timer, Render turns Timer into an
 * offset, and ButtonDown can cut the hold phase short.
 */
using System;
using System.Collections.Generic;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadMesh;
using Base3DWrappers;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using System.IO;
using GameObjects;
using GameObjectCollections;

namespace GameMainLoop
{
	public class BonusScreen_Component : MainLoopComponent
	{
		public override void		Init(GameInstance GameInstance)
		{
			base.Init(GameInstance);

			this.BonusSound	=	new SoundWrapper(GameInstance,
												new EntityNameStruct("kids_scream_001", null));


			// Unlit, opaque, two-sided textured plane; Begin(BonusModes) fills in its TextureID
			// for each bonus.
			this.BonusShader = new ShaderInfo();
			this.BonusShader.CullMode			=	CullMode.None;
			this.BonusShader.Effect				=	StandardShaders.FlatTextureOpaque;
			this.BonusShader.LightingOn			=	false;
			this.BonusShader.MaterialStruct.Ambient.SetAs_White();
			this.BonusShader.MeshPrimitive		=	MadPrimitives.Plane;
			this.BonusShader.Pass				=	0;
			this.BonusShader.ZBuffer			=	ZBuffer.ZBufferOn;

			//avoids shadows flickering thru foreground
			this.BonusShader.AlphaTest			=	0.0f;
			this.BonusShader.Alpha				=	1.0f;

			this.BonusShader.Initialize(GameInstance.RenderController);


			//load bonus textures
			this.BonusTextureIDs	=	new List<int>();


			// Each pass tries the enum value tI+1. When BonusModes has no name for that value,
			// ToString returns the bare number and the loop stops. So entry k of BonusTextureIDs
			// holds the texture for mode value k+1, and only values counting up from 1 without a
			// gap get textures.
			for( int tI = 0; tI < 1000; tI++ )
			{
				BonusModes	Mode	=	(BonusModes)(tI+1);


				//if we have not enough names to set all modes then end
				if( Mode.ToString() == (tI+1).ToString() )	{	break;	}

				String		TextureName	=	"BonusMode_"+ Mode.ToString();
				this.BonusTextureIDs.Add( GameInstance.RenderController.LoadStandardTexture(ref TextureName, 1) );

			}

		}

		public override void Begin()
		{
		}

		/// <summary>
		/// Mode value 1 maps to list index 0, so a mode past the last loaded texture throws
		/// ArgumentOutOfRangeException. Random.Next(4) yields 0 to 3, one for each case of the
		/// switch in Render.
		/// </summary>
		public void	Begin(BonusModes Mode)
		{
			this.finished	=	false;
			this.BonusShader.TextureID	=	this.BonusTextureIDs[(int)Mode - 1];
			this.Timer					=	0.0f;
			this.SlideDir				=	this.Random.Next(4);
		}

		public override void Dispose()
		{
			this.BonusShader.Dispose(this.GameInstance.RenderController);

			this.BonusSound.Dispose();
			this.BonusSound		=	null;
		}

		public override bool Finished
		{
			get { return this.finished; }
		}

		private SoundWrapper		BonusSound;

		private bool	finished;

		private ShaderInfo			BonusShader;

		private float	Timer;

		private MatrixClass			SlideTransform	=	MatrixClass.Create();

		private float				SlideTime	=	2.0f;
		private	float				HoldTime	=	2.0f;

		private	List<int>			BonusTextureIDs;

		private Random				Random		=	new Random();

		private int					SlideDir;


		public override void	AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
		{}

		public override void	Animate(float SecondsElapsed)
		{
			this.Timer	+=	SecondsElapsed;

			// Timer spans slide-in, hold and slide-out. The durations are assigned after this
			// check, so the first frame compares against the initial 2 s values (6 s total) and
			// later frames against 0.5 + 3 + 0.5 = 4 s.
			if( this.Timer > (this.SlideTime + this.HoldTime + this.SlideTime ) )
			{	this.finished	=	true;	}


			this.SlideTime		=	0.5f;
			this.HoldTime		=	3.0f;
		}

		public override void	Render(float SecondsElapsed)
		{
			// Pos falls from 1 to 0 during slide-in, stays 0 while held, rises back to 1 during
			// slide-out, and is then doubled into a 0 to 2 offset. With SlideTime 0.5 and Timer
			// 0.25, Pos = (1 - 0.5) * 2 = 1. Both slides use the same sign, so the plane leaves
			// toward the side it came from.
			float	Pos;
			if( this.Timer < this.SlideTime)
			{
				Pos	=	1.0f - this.Timer/this.SlideTime;
			}
			else
			if( this.Timer < (this.SlideTime + this.HoldTime ) )
			{
				Pos	=	0.0f;
			}
			else
			{
				Pos	=	( (this.Timer - (this.SlideTime + this.HoldTime) )/this.SlideTime);
			}
			Pos	*=	2.0f;

			// SlideTransform is rebuilt every frame: a plane scaled by 2 in X and Y, combined with
			// the translation chosen by SlideDir.
			this.SlideTransform.SetAs_Scaling(2,2,1);

			switch( this.SlideDir )
			{
				case 0: GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Translation(0,Pos,0); break;
				case 1: GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Translation(0,-Pos,0); break;
				case 2: GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Translation(Pos,0,0); break;
				case 3: GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Translation(-Pos,0,0); break;
				default: throw new Exception("Random Slide Dir Error sedf4");
			}

			this.SlideTransform.SetAs_Multiply(this.SlideTransform, GlobalTempValues.RenderThread.TempMatrix_1);



			//draw initial stuff
			GameInstance.RenderController.BeginRender_0_LinearDepth(BonusScreen_Component.WhiteColor);
			GameInstance.Scene.Draw_0_Initial_LinearDepth(SecondsElapsed);

			GameInstance.RenderController.BeginRender_1_AlphaTest();
			GameInstance.Scene.Draw_1_AlphaTest();

			GameInstance.RenderController.BeginRender_2_Lighting();
			GameInstance.Scene.Draw_2_Lighting();
			GameInstance.RenderController.BeginRender_3_AlphaBlend();
			GameInstance.Scene.Draw_3_AlphaBlend();


			GameInstance.RenderController.Render(BonusShader,SlideTransform);
		}

		public override void ButtonDown(int ControllerIndex, MadButtons Button)
		{
			switch( Button )
			{
				case MadButtons.Start:
				case MadButtons.A: case MadButtons.B: case MadButtons.Y:
				{
					// Only during the hold phase do Start, A, B or Y jump Timer to the end of the
					// hold, which starts the slide-out at once; presses during either slide change
					// nothing.
					if( this.Timer > this.SlideTime && this.Timer < (this.SlideTime + this.HoldTime) )
					{	this.Timer	=	this.SlideTime + this.HoldTime;	}

					break;
				}
			}
		}

		public override void End()
		{
		}

        public override void ButtonUp(int ControllerIndex, MadButtons Button) { }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info) { }


        public override MainLoopStates MainLoopState { get { return MainLoopStates.BonusScreen; } }
	}
}
