/*
 * Holds a list of character states and switches between them by name. Initialize enters the state
 * named InitialState. Animate drives the current state each frame and turns the analog stick and
 * the state's finish flag into transition events. HandleEvent either follows the current state's
 * transition table to another state or passes the event to the state. States are stored as a type
 * byte plus each state's own data, with the initial state's name last.
 */
namespace GameObjectCollections.CharacterController.StateMachine
{
  using Base3DWrappers;
  using GameObjectCollections;
  using GameObjects;
  using GameObjects.Entity;
  using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
  using GameObjectCollections.CharacterController.StateMachine.States;
  using System;
  using System.Collections.Generic;
  using System.IO;

  public class CharacterStateMachine
  {
    protected GameInstance GameInstance;
    protected GameCharacter Character;
    public string InitialState;
    protected CharacterState CurrentState = null;
    public List<CharacterState> States = new List<CharacterState>();
    private Vector2Class emptyV2 = new Vector2Class(0f, 0f);
    /// <summary>
    /// Latest stick value, kept so that a state entered through a transition starts with the stick
    /// input from the frame that caused it.
    /// </summary>
    private Vector2Class LastAnalogStick = new Vector2Class(0f, 0f);

    public CharacterStateMachine(GameInstance GameInstance, GameCharacter Character, List<CharacterState> States, string InitialState)
    {
      this.GameInstance = GameInstance;
      this.Character = Character;
      this.States = States;
      this.InitialState = InitialState;
    }
    /// <summary>
    /// Leaves the machine with no current state; Initialize has to be called again to enter one.
    /// </summary>
    internal void Reset(GameCharacter Character)
    {
      this.Exit();
      this.Character = Character;
      foreach (CharacterState cs in States)
      {
        cs.Reset(Character);
      }
    }
    /// <summary>
    /// With no states this does nothing; otherwise FindState throws if InitialState names no state.
    /// The entered state sees a zero stick.
    /// </summary>
    public void Initialize()
    {
      if (States.Count == 0)
      {
        return;
      }
      Exit();
      CurrentState = FindState(InitialState);
      CurrentState.OnStateEnter(this.emptyV2);
    }
    public void Exit()
    {
      if (CurrentState == null)
      {
        return;
      }
      CurrentState.OnStateExit();
      CurrentState = null;
    }

    public bool SmoothAnalgue
    {
      get
      {
        if (CurrentState == null)
        {
          return false;
        }
        return CurrentState.SmoothAnalgue;
      }
    }

    /// <summary>
    /// Events are raised in a fixed order: StateFinished, then stick active or inactive, then at
    /// most one direction event, and each can switch states, so later ones reach whichever state is
    /// current by then. The sideways dead zone widens from 0.2 to 0.4 when the stick is pushed far
    /// up or down. Example: (0.3, 0.7) gives UpOnly, (0.3, 0.5) gives LeftRight, and (0.1, 0.4)
    /// gives no direction event.
    /// </summary>
    public void Animate(float SecondsElapsed, Vector2Class AnalogStick)
    {
      // Stored before the null check so the value stays current even with no active state.
      LastAnalogStick.SetValue(AnalogStick);
      if (CurrentState == null)
      {
        return;
      }
      CurrentState.Animate(SecondsElapsed, AnalogStick);
      if (CurrentState.StateFinished)
      {
        this.HandleEvent(TransitionEventTypes.StateFinished);
      }
      if (AnalogStick.IsEmpty())
      {
        this.HandleEvent(TransitionEventTypes.AnalogueStickNotActive);
      }
      else
      {
        this.HandleEvent(TransitionEventTypes.AnalogueStickActive);
        float UpDeadZone = .6F;
        float LeftRightDeadZone = .2F;
        if (Math.Abs(AnalogStick.Y) > UpDeadZone)
        {
          LeftRightDeadZone = .4F;
        }
        if (Math.Abs(AnalogStick.X) > LeftRightDeadZone)
        {
          this.HandleEvent(TransitionEventTypes.AnalogueStickLeftRight);
        }
        else
        {
          if (AnalogStick.Y > UpDeadZone)
          {
            this.HandleEvent(TransitionEventTypes.AnalogueStickUpOnly);
          }
          else
          {
            if (AnalogStick.Y < -UpDeadZone)
            {
              this.HandleEvent(TransitionEventTypes.AnalogueStickDownOnly);
            }
          }
        }
      }
    }
    /// <summary>
    /// A transition happens only when the state allows it and its table has an entry for this
    /// event; the old state then exits and the named state enters with the last stick value.
    /// Otherwise the current state handles the event itself.
    /// </summary>
    public void HandleEvent(TransitionEventTypes TET)
    {
      if (CurrentState == null)
      {
        return;
      }
      if ((CurrentState.TransitionEnabled) && (CurrentState.StateTransitions.ContainsKey(((int)TET))))
      {
        CurrentState.OnStateExit();
        CurrentState = FindState(CurrentState.StateTransitions[(int)TET]);
        CurrentState.OnStateEnter(LastAnalogStick);
        return;
      }
      CurrentState.HandleEvent(TET);
    }
    /// <summary>
    /// Clears CurrentState without calling OnStateExit on it.
    /// </summary>
    public void Dispose()
    {
      foreach (CharacterState cs in States)
      {
        cs.Dispose();
      }
      CurrentState = null;
    }
    /// <summary>
    /// Linear search by name; the first match wins when names repeat, and an unknown name throws.
    /// </summary>
    private CharacterState FindState(string StateName)
    {
      foreach (CharacterState cs in States)
      {
        if (cs.StateName == StateName)
        {
          return cs;
        }
      }
      throw new Exception("No such state exists : " + StateName);
    }

    /// <summary>
    /// Each state is preceded by a StateTypes byte that picks its class; an unrecognised byte
    /// throws and stops the load.
    /// </summary>
    public CharacterStateMachine(GameInstance GameInstance, GameCharacter Character, BinaryReader breader)
    {
      this.GameInstance = GameInstance;
      this.Character = Character;
      int StateCount = breader.ReadInt32();
      for (int i = 0; i < StateCount; ++i)
      {
        StateTypes st = (StateTypes)breader.ReadByte();
        switch (st)
        {
          case StateTypes.Base:
            States.Add(new CharacterState(GameInstance, Character, breader));
            break;
          case StateTypes.LoopAnimaion:
            States.Add(new LoopAnimationState(GameInstance, Character, breader));
            break;
          case StateTypes.SilenceSmoothWalk:
            States.Add(new SilenceSmoothWalkState(GameInstance, Character, breader));
            break;
          case StateTypes.AnalogWalk:
            States.Add(new AnalogWalkState(GameInstance, Character, breader));
            break;
          case StateTypes.DualAnimaion:
            States.Add(new DualAnimationState(GameInstance, Character, breader));
            break;
          case StateTypes.SingleAnimation:
            States.Add(new SingleAnimationState(GameInstance, Character, breader));
            break;
          case StateTypes.SilenceSingleFire:
            States.Add(new SilenceSingleFireState(GameInstance, Character, breader));
            break;
          case StateTypes.SilenceAutoFire:
            States.Add(new SilenceAutoFireState(GameInstance, Character, breader));
            break;
          case StateTypes.SilenceSmoothStillFire:
            States.Add(new SilenceSmoothStillFireState(GameInstance, Character, breader));
            break;
          case StateTypes.SilenceMelee:
            States.Add(new SilenceMeleeState(GameInstance, Character, breader));
            break;
          case StateTypes.SilenceJump:
            States.Add(new SilenceJumpState(GameInstance, Character, breader));
            break;
          case StateTypes.SilenceReverseFireWalk:
            States.Add(new SilenceReverseFireWalkState(GameInstance, Character, breader));
            break;
          case StateTypes.SilenceThrowGrenade:
            States.Add(new SilenceThrowGrenadeState(GameInstance, Character, breader));
            break;
          default:
            throw new Exception("UnknownState " + st);
        }
      }
      this.InitialState = breader.ReadString();
    }

    public void Write(BinaryWriter bwriter)
    {
      bwriter.Write(States.Count);
      foreach (CharacterState cs in States)
      {
        bwriter.Write((byte)cs.StateType);
        cs.Write(bwriter);
      }
      // BinaryWriter.Write throws ArgumentNullException for a null string, so InitialState must be
      // set before writing; AddState sets it to the first state added when none was given.
      bwriter.Write(InitialState);
    }

    public void AddState(CharacterState CharacterState)
    {
      States.Add(CharacterState);
      if (InitialState == null)
      {
        InitialState = CharacterState.StateName;
      }
    }
  }
}
