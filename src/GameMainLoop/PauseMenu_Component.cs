/*
 * Runs the in-game pause menu over the game scene and reports the player's choice through Result,
 * which a caller reads once Finished turns true; Quit also records QuitControllerIndex. Init
 * builds the menu, the pause sound, the banner shader and two per-player banner textures.
 * Begin(int) clears the result, plays the pause sound and brings the sound and vibration items in
 * line with the current global settings. PausingController limits input to one controller and
 * selects the banner, while -1 lets any controller mapped to a player drive the menu. Stick and
 * button input move the cursor or act on the selected item's name, toggling music mute and
 * stepping the controller's rumble level in place.
 */
using System;
using System.Collections.Generic;
using Base3DWrappers;
using GameObjectCollections;
using GameObjectCollections.Menu;
using GameObjects;
using GameObjects.Entity;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadMesh;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using GameObjectCollections.Level;

namespace GameMainLoop
{
	public class PauseMenu_Component : MainLoopComponent
	{
		/// <summary>
		/// None keeps the menu open; any other value makes Finished true.
		/// </summary>
		public enum Results
		{
			None,
			Resume,
			Help,
			Quit,
			HighScores,
			Tips,
		}

		public override void	Init(GameInstance GameInstance)
		{
			base.Init(GameInstance);

			this.PauseMenu = (GameMenu)BaseCollection.Create(	GameInstance,
																new EntityNameStruct("PauseMenu", System.IO.Path.Combine(CollectionTypes.Menu.ToString(),"survivalpack1")),
																CollectionTypes.Menu);

			this.LevelPauseSound	=	new	SoundWrapper(	GameInstance,
															new EntityNameStruct("Level_Pause", null));

			this.PauseShader = new ShaderInfo();
			this.PauseShader.CullMode			=	CullMode.None;
			this.PauseShader.Effect				=	StandardShaders.FlatTextureOpaque;
			this.PauseShader.LightingOn			=	false;
			this.PauseShader.MaterialStruct.Ambient.SetAs_White();
			this.PauseShader.MeshPrimitive		=	MadPrimitives.Plane;
			this.PauseShader.Pass				=	0;
			this.PauseShader.ZBuffer			=	ZBuffer.ZBufferOn;

			//avoids shadows flickering thru foreground
			this.PauseShader.AlphaTest			=	0.0f;
			this.PauseShader.Alpha				=	1.0f;

			this.PauseShader.Initialize(GameInstance.RenderController);


			// Indices 0 and 1 match the PausingController values, and Render draws a banner only
			// for those two.
			this.PauseTextures[0]	=	GameInstance.RenderController.LoadStandardTexture("sp_player1pause", 1);
			this.PauseTextures[1]	=	GameInstance.RenderController.LoadStandardTexture("sp_player2pause", 1);

		}


		public override void Begin()
		{
			// -1 means no controller owns the pause, so every mapped controller can drive the menu
			// and no banner is drawn.
			this.Begin(-1);
		}

		public void Begin(int PausingController)
		{
			this.PausingController	=	PausingController;
			this.QuitControllerIndex	=	-1;

			this.Result		=	Results.None;

			this.LevelPauseSound.Reset();
			this.LevelPauseSound.Play(false);

			this.MenuSoundSet();
			// With no pausing controller, the menu shows controller 0's rumble setting.
			this.MenuRumbleSet(Math.Max(0, PausingController));

			// The cursor goes back to the first item after the sound and rumble setup, which may
			// have moved it.
			this.PauseMenu.SetCursor(0);
		}

		/// <summary>
		/// SoundOn and SoundOff act as one toggle. Exactly one is enabled, matching
		/// GlobalMusicMute, and the cursor is placed on it so the selection stays on the toggle
		/// after it flips.
		/// </summary>
		private void MenuSoundSet()
		{
			if( LevelMusic.GlobalMusicMute )
			{
				this.PauseMenu.SetEnabled("SoundOn", false);
				this.PauseMenu.SetEnabled("SoundOff", true);
				this.PauseMenu.SetCursor("SoundOff");
			}
			else
			{
				this.PauseMenu.SetEnabled("SoundOn", true);
				this.PauseMenu.SetEnabled("SoundOff", false);
				this.PauseMenu.SetCursor("SoundOn");
			}
		}

		/// <summary>
		/// The four Vibrate items stand for one setting per controller; only the item matching
		/// GlobalRumbleEnable[ControllerIndex] is left enabled and selected. Because the method
		/// returns unless the cursor is on a Vibrate item, it can be called on every input to show
		/// the rumble level of whichever controller is pressing.
		/// </summary>
		private void	MenuRumbleSet(int ControllerIndex)
		{
			if( !this.PauseMenu.SelectedItemName.StartsWith("Vibrate"))
			{	//rumble changes made in pause menu
                return;
			}


			//kill old rumbles
			this.PauseMenu.SetEnabled("VibrateAll",false);
			this.PauseMenu.SetEnabled("VibrateSome",false);
			this.PauseMenu.SetEnabled("VibrateFew",false);
			this.PauseMenu.SetEnabled("VibrateNone",false);

			String	NewRumble;

			// ControllerIndex indexes the global array directly, so it must be a valid controller
			// index; an unknown state throws.
			switch( GCUtilities.GlobalRumbleEnable[ControllerIndex] )
			{
				case GCUtilities.GlobalRumbleStates.All:		NewRumble	= "VibrateAll";	break;
				case GCUtilities.GlobalRumbleStates.Some:		NewRumble	= "VibrateSome";	break;
				case GCUtilities.GlobalRumbleStates.Few:		NewRumble	= "VibrateFew";	break;
				case GCUtilities.GlobalRumbleStates.None:		NewRumble	= "VibrateNone";	break;
				default:	throw new Exception("bad rumble state : "+ GCUtilities.GlobalRumbleEnable[ControllerIndex] );
			}

			this.PauseMenu.SetEnabled(NewRumble,true);
			this.PauseMenu.SetCursor(NewRumble);
		}

		public override void Dispose()
		{
			this.PauseMenu.Dispose();
			this.PauseMenu	=	null;

			this.LevelPauseSound.Dispose();
			this.LevelPauseSound	=	null;
		}

		public override bool Finished
		{
			get { return this.Result != Results.None; }
		}

		GameMenu	PauseMenu;

		private SoundWrapper		LevelPauseSound;

		public	Results				Result;

		/// <summary>
		/// Set only when Quit is chosen; Begin resets it to -1.
		/// </summary>
		public	int					QuitControllerIndex;

		private	int[]				PauseTextures		=	new	int[]{-1,-1};
		private ShaderInfo			PauseShader;
		private MatrixClass			PauseWorld			=	MatrixClass.Create();

		/// <summary>
		/// 0 or 1 while a single controller owns the pause, otherwise -1.
		/// </summary>
		public	int					PausingController	=	-1;

		/// <summary>
		/// Counts down between stick-driven cursor moves, so a held stick repeats at
		/// AnalogueStickSampleInterval rather than every frame.
		/// </summary>
		private float	AnaloguStickTimer;

		public override void	Animate(float SecondsElapsed)
		{
			this.PauseMenu.Animate(SecondsElapsed);

			AnaloguStickTimer	-=	SecondsElapsed;
			// Unless AnimateController flagged stick movement since the last reset, the timer is
			// pinned at 0, so a fresh push is not held back by a leftover interval. The flag is
			// then cleared for the next round of input.
			if( !this.AnalogueActive )	{	AnaloguStickTimer	=	0.0f;	}

			this.AnalogueActive	=	false;

            // One controller keeps ownership only while both players are active; otherwise any
            // controller may use the menu.
            if (this.PausingController >= 0)
            {
                if( (!MainLoopComponent.PlayerIsActive(0))
                    ||(!MainLoopComponent.PlayerIsActive(1)) )
                {
                    this.PausingController	=	-1;
                }
            }

            


            // With no active player, the menu closes itself as if Resume had been chosen.
            if ((!MainLoopComponent.PlayerIsActive(0))
                &&(!MainLoopComponent.PlayerIsActive(1)))
            {
                this.Result	=	Results.Resume;
            }
		}

		public override void	AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
		{
			// Only the owning controller can steer with the stick, and controllers not mapped to a
			// player are ignored.
			if( (this.PausingController >=0)
			&&	( ControllerIndex != this.PausingController ) )
			{	return;	}


			int	PlayerIndex		=	MainLoopComponent.ControllerPlayerMap[ControllerIndex];
			if( PlayerIndex < 0 )	{	return;	}

			// X and Y are summed into one value; for example, X 0.4 and Y 0.3 give 0.7. A positive
			// sum steps the cursor the way DPadUp does, and a negative sum the way DPadDown does.
			float AnaloguStickPCT =	AnalogueStick.Y +	AnalogueStick.X;

			if( AnaloguStickTimer < 0.0f )
			{
				if( AnaloguStickPCT > AnaloguStickMin )
				{
					this.PauseMenu.MoveCursor(false);
					MenuRumbleSet(ControllerIndex);

					AnaloguStickTimer	=	AnalogueStickSampleInterval;
					AnalogueActive		=	true;

				}
				else
					if(	AnaloguStickPCT < -AnaloguStickMin )
				{
					this.PauseMenu.MoveCursor(true);
					MenuRumbleSet(ControllerIndex);

					AnaloguStickTimer	=	AnalogueStickSampleInterval;
					AnalogueActive		=	true;
				}

			}
			else
				if( Math.Abs(AnaloguStickPCT) >= AnaloguStickMin )
			{
				AnalogueActive		=	true;
			}
		}

		public override void	Render(float SecondsElapsed)
		{
			this.GameInstance.RenderController.BeginRender_0_LinearDepth(WhiteColor);
			this.GameInstance.Scene.Draw_0_Initial_LinearDepth(SecondsElapsed);
			this.GameInstance.RenderController.BeginRender_1_AlphaTest();
			this.GameInstance.Scene.Draw_1_AlphaTest();
			this.GameInstance.RenderController.BeginRender_2_Lighting();
			this.GameInstance.Scene.Draw_2_Lighting();
			this.GameInstance.RenderController.BeginRender_3_AlphaBlend();
			this.GameInstance.Scene.Draw_3_AlphaBlend();

			this.PauseMenu.DrawAll(false);

			// The banner quad is scaled to 0.6 by 0.15 and moved up by 0.89. It is drawn after the
			// menu, and only when PausingController is 0 or 1.
			GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(0.6f,0.15f ,1.0f);
			GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(0.0f, 0.89f, 0.0f);
			this.PauseWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1,GlobalTempValues.RenderThread.TempMatrix_2);

			if( this.PausingController==0)
			{
				this.PauseShader.TextureID		=	this.PauseTextures[0];
				this.GameInstance.RenderController.Render(this.PauseShader,PauseWorld);
			}
			else
				if( this.PausingController==1 )
			{
				this.PauseShader.TextureID		=	this.PauseTextures[1];
				this.GameInstance.RenderController.Render(this.PauseShader,PauseWorld);
			}
		}


        public override void ButtonDown(int ControllerIndex, MadButtons Button)
        {

            // A Start press from another controller releases ownership, so every mapped controller
            // can then use the menu and the banner disappears; that controller's other buttons are
            // dropped.
            if ((this.PausingController >= 0)
            &&  (ControllerIndex != this.PausingController))
            {
                if (Button == MadButtons.Start) { this.PausingController = -1; }
                return;
            }



            int PlayerIndex = MainLoopComponent.ControllerPlayerMap[ControllerIndex];
            if (PlayerIndex < 0) { return; }


            // Refreshes the rumble items to this controller's setting before acting, so a Vibrate
            // choice below steps from the level shown for this controller.
            MenuRumbleSet(ControllerIndex);

            //Menu Callback
            switch (Button)
            {
                case MadButtons.DPadDown:
                case MadButtons.DPadRight:
                    this.PauseMenu.MoveCursor(true);
                    break;

                case MadButtons.DPadUp:
                case MadButtons.DPadLeft:
                    this.PauseMenu.MoveCursor(false);
                    break;

                case MadButtons.B:
                    this.Result = Results.Resume;
                    break;

                case MadButtons.Y:
                    // Y and the AlertFriend item both send FriendMessage for the controller that
                    // pressed.
                    MainLoopComponent.Initialization.SendFriendMessage(ControllerIndex, FriendMessage);
                    break;

                case MadButtons.Start:
                case MadButtons.A:
                    // Acts on the selected item's name. Names not listed here throw, so every item
                    // in the menu collection needs a case.
                    switch (this.PauseMenu.SelectedItemName)
                    {
                        case "Resume": this.Result = Results.Resume; break;

                        case "Quit":
                            this.Result = Results.Quit;
                            // Records which controller quit, for the caller to read along with
                            // Result.
                            this.QuitControllerIndex = ControllerIndex;
                            break;

                        case "Help":
                            this.Result = Results.Help;
                            break;

                        case "HighScores":
                            this.Result = Results.HighScores;
                            break;

                        case "Tips":
                            this.Result = Results.Tips;
                            break;

                        // SoundOn mutes the music and SoundOff unmutes it; MenuSoundSet then shows
                        // the other item of the pair.
                        case "SoundOn":
                            LevelMusic.GlobalMusicMute = true;
                            MenuSoundSet();
                            break;

                        case "SoundOff":
                            LevelMusic.GlobalMusicMute = false;
                            MenuSoundSet();
                            break;

                        // Each Vibrate item steps the pressing controller's rumble one level: All
                        // to Some to Few to None, then back to All. The visible item is then
                        // swapped to match; for example, choosing VibrateFew sets None and leaves
                        // VibrateNone selected.
                        case "VibrateAll":
                            GCUtilities.GlobalRumbleEnable[ControllerIndex] = GCUtilities.GlobalRumbleStates.Some;
                            this.MenuRumbleSet(ControllerIndex);
                            break;
                        case "VibrateSome":
                            GCUtilities.GlobalRumbleEnable[ControllerIndex] = GCUtilities.GlobalRumbleStates.Few;
                            this.MenuRumbleSet(ControllerIndex);
                            break;
                        case "VibrateFew":
                            GCUtilities.GlobalRumbleEnable[ControllerIndex] = GCUtilities.GlobalRumbleStates.None;
                            this.MenuRumbleSet(ControllerIndex);
                            break;
                        case "VibrateNone":
                            GCUtilities.GlobalRumbleEnable[ControllerIndex] = GCUtilities.GlobalRumbleStates.All;
                            this.MenuRumbleSet(ControllerIndex);
                            break;

                        case "AlertFriend":
                            MainLoopComponent.Initialization.SendFriendMessage(ControllerIndex, FriendMessage);
                            break;

                        default:
                            throw new Exception("Pause Menu Logic Error : "+this.PauseMenu.SelectedItemName);
                    }

                    break;
            }
        }

		public override void	End()
		{
		}

        public override void ButtonUp(int ControllerIndex, MadButtons Button) { }

        public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, List<CollisionInfoClass> Info) { }

        public override MainLoopStates MainLoopState { get { return MainLoopStates.PauseMenu; } }
	}
}
