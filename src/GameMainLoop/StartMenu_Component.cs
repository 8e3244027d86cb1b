/*
 * Title menu, navigated by D-pad or the vertical stick; the item confirmed with A or Start becomes
 * Result, which ends the component. The Purchase item is enabled only while DemoVersion is true,
 * and Animate rechecks the flag every frame so the item follows a change made during the menu. Y,
 * or choosing AlertFriend, sends a friend message without finishing the menu.
 */
using System;
using Base3DWrappers;
using GameMainLoop;
using EvteLor.Definitions;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;

namespace GameMainLoop
{
public class StartMenu_Component:MainLoopComponent
{
	public enum Results
	{
		None,
		Play,
		Help,
		HighScores,
		Exit,
		Purchase,
		SurvivalPlay,
		Massage
	}

	private GameObjectCollections.Menu.GameMenu StartMenu;
	public Results Result; 

	private float AnaloguStickTimer;
	private bool lastDemoVersion;
    /// <summary>
    /// Set to the controller that confirmed Purchase.
    /// </summary>
    public int PurchaseRequester;

	public override void Init(GameObjects.GameInstance GameInstance)
	{
		base.Init(GameInstance);

		StartMenu = (GameObjectCollections.Menu.GameMenu)GameObjectCollections.BaseCollection.Create(GameInstance, new GameObjects.EntityNameStruct("survivalpackstartmenu", System.IO.Path.Combine(GameObjectCollections.CollectionTypes.Menu.ToString(), "survivalpack1")), GameObjectCollections.CollectionTypes.Menu);
	}

	public override void Begin()
	{
		Result = Results.None;

		// Begin records the flag so Animate can detect later changes, then sets Purchase to match
		// and puts the cursor on the first item.
		lastDemoVersion = DemoVersion;
		StartMenu.SetEnabled("Purchase",lastDemoVersion);
		StartMenu.SetCursor(0);
	}

	public override void Dispose()
	{
		StartMenu.Dispose();
		StartMenu = null;
	}

	public override void Animate(float SecondsElapsed)
	{
		// SetEnabled is called only when the flag actually changes, not every frame.
		if(DemoVersion != lastDemoVersion)
		{
			lastDemoVersion = DemoVersion;
			StartMenu.SetEnabled("Purchase",lastDemoVersion);
		}

		StartMenu.Animate(SecondsElapsed);

		AnaloguStickTimer -= SecondsElapsed;

		if(!AnalogueActive)
			AnaloguStickTimer = 0;

		AnalogueActive = false;
	}

	public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick)
	{
		// Only the Y axis counts here, and activity is flagged before the timer check, so any push
		// past 0.3 keeps Animate from zeroing the timer.
		if(Math.Abs(AnalogueStick.Y) > AnaloguStickMin)
			AnalogueActive = true;

		if(AnaloguStickTimer < 0)
		{
			// Positive Y moves with MoveCursor(false), the same direction as D-pad up.
			if(AnalogueStick.Y > AnaloguStickMin)
			{
				StartMenu.MoveCursor(false);
				AnaloguStickTimer = AnalogueStickSampleInterval;
				AnalogueActive = true;
				return;
			}
			else if(AnalogueStick.Y < -AnaloguStickMin)
			{
				StartMenu.MoveCursor(true);
				AnaloguStickTimer = AnalogueStickSampleInterval;
				AnalogueActive = true;
				return;
			}

		}

	}

	public override void Render(float SecondsElapsed)
	{
		GameInstance.RenderController.BeginRender_0_LinearDepth(WhiteColor);
		GameInstance.RenderController.BeginRender_3_AlphaBlend();
		StartMenu.DrawAll(false);
	}

	public override bool Finished
	{
		get { return Result != Results.None; }
	}

	public override void ButtonDown(int ControllerIndex, MadButtons Button)
	{
		switch(Button)
		{
		case MadButtons.DPadDown:
		case MadButtons.DPadRight:
			StartMenu.MoveCursor(true);
			break;

		case MadButtons.DPadUp:
		case MadButtons.DPadLeft:
			StartMenu.MoveCursor(false);
			break;

		case MadButtons.Y:
			Initialization.SendFriendMessage(ControllerIndex, FriendMessage);
			break;
			
		case MadButtons.Start:
		case MadButtons.A:
			// Names not listed leave Result at None, so the menu stays open; AlertFriend sends its
			// message and also stays.
			switch(StartMenu.SelectedItemName)
			{
			case "Play":
				Result = Results.Play;
				break;

			case "SurvivalPlay":
				Result = Results.SurvivalPlay;
				break;

			case "Exit":
				Result = Results.Exit;
				break;

			case "Help":
				Result = Results.Help;
				break;

			case "HighScores":
				Result = Results.HighScores;
				break;

			case "Purchase":
	            PurchaseRequester = ControllerIndex;
				Result = Results.Purchase;
				break;

			case "Massage":
				Result = Results.Massage;
				break;

			case "AlertFriend":
				Initialization.SendFriendMessage(ControllerIndex, FriendMessage);
				break;
			}

			break;

		// These buttons are matched explicitly and do nothing.
		case MadButtons.Back:
		case MadButtons.RShoulder:
		case MadButtons.LShoulder:
		case MadButtons.RTrigger:
		case MadButtons.LTrigger:break;

		}
	}

	public override void End()
	{
	}

	public override void ButtonUp(int ControllerIndex, MadButtons Button)
	{
	}

	public override void OnCollisionBegin(PhysicsBody Body1, PhysicsBody Body2, System.Collections.Generic.List<CollisionInfoClass> Info)
	{
	}

	public override MainLoopStates MainLoopState
	{
		get { return MainLoopStates.StartMenu; }
	}
}
}
