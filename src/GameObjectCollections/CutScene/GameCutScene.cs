/*
 * Plays a list of cut scene commands in order while holding a lock on the scene camera.
 * RunCutScene saves the camera motion type, resets the commands and takes the lock. Each Animate
 * call advances the active commands and starts further ones, and running clears once every command
 * has started and finished. EndRun then restores the motion type, releases the lock, turns off
 * depth blur and disables the collection's nodes.
 */
namespace GameObjectCollections.CutScene
{
  using GameObjects;
  using GameObjects.Entity;
  using MadPhysicsDefinitions.Bodies;
  using System;
  using System.Collections.Generic;
  using System.IO;

  public class GameCutScene : BaseCollection
  {
    bool running = false;

    Guid CameraLock = Guid.Empty;

    protected int CurrentInstruction = 0;
    private GameObjects.Camera.CameraContainer.CameraInfoMotionTypes CameraMotionType;

    protected List<GameCutSceneCommand> Commands = new List<GameCutSceneCommand>();

    private List<GameCutSceneCommand> ActiveCommands = new List<GameCutSceneCommand>();
    private List<GameCutSceneCommand> Keepers = new List<GameCutSceneCommand>();

    public GameCutScene(GameInstance GameInstance)
      : base(GameInstance)
    {
    }

    public override CollectionTypes CollectionType
    {
      get { return CollectionTypes.CutScene; }
    }

    public bool Running
    {
      get
      {
        return running;
      }
    }

    /// <summary>
    /// Stays true after running clears and until EndRun releases the camera lock, so a cut scene
    /// that is done but not yet ended is Active but not Running.
    /// </summary>
    public bool Active
    {
      get
      {
        return CameraLock != Guid.Empty;
      }
    }

    /// <summary>
    /// Throws if the previous run is still going.
    /// </summary>
    public void RunCutScene()
    {
      if (Running)
      {
        throw new Exception("Attempt to double run a cut scene");
      }

      running = true;

      ActiveCommands.Clear();
      this.CameraMotionType = GameInstance.Scene.CameraContainer.GetMotionType();
      foreach (GameCutSceneCommand gcsc in Commands)
      {
        gcsc.Reset();
      }
      CurrentInstruction = 0;
      CameraLock = GameInstance.Scene.CameraContainer.Lock();
    }

    public override void Animate(float SecondsElapsed)
    {
      base.Animate(SecondsElapsed);
      if (!Running)
      {
        return;
      }

      // A command whose Animate returns false is kept for the next frame; Keepers and
      // ActiveCommands are then swapped so both lists are reused rather than reallocated.
      Keepers.Clear();
      int i;
      for (i = 0; i < ActiveCommands.Count; ++i)
      {
        if (!ActiveCommands[i].Animate(CameraLock, SecondsElapsed))
        {
          Keepers.Add(ActiveCommands[i]);
        }
      }

      List<GameCutSceneCommand> Temp = Keepers;
      Keepers = ActiveCommands;
      ActiveCommands = Temp;

      // Keeps starting commands while the last active one does not yield. Example: with A (no
      // yield), B (yield), C, the first frame starts A and B; if B finishes while A runs, A is
      // last again and C starts. Commands started here are first animated on the next frame.
      while ((ActiveCommands.Count == 0 || ActiveCommands[ActiveCommands.Count - 1].YieldForResult == false) && CurrentInstruction < Commands.Count)
      {
        ActiveCommands.Add(Commands[CurrentInstruction]);
        CurrentInstruction++;
      }

      // Running stops only when every command has been started and none remain active.
      if (CurrentInstruction == Commands.Count)
      {
        if (ActiveCommands.Count == 0)
        {
          running = false;
        }
      }

    }

    public void EndRun()
    {
      GameInstance.Scene.CameraContainer.SetMotionType(this.CameraMotionType);
      GameInstance.Scene.CameraContainer.UnLock(CameraLock);
      CameraLock = Guid.Empty;
      var db = GameInstance.RenderController.GetDepthBlur();
      db.Enable = false;
      GameInstance.RenderController.SetDepthBlur(db);
      this.Init();
    }

    /// <summary>
    /// Searches this collection's nodes by UniqueName first, then falls back to the scene's lookup
    /// by name.
    /// </summary>
    public GameObject FindNode(string Name)
    {
      foreach (GameObject go in this.CollectionNodes)
      {
        if (go.UniqueName == Name)
        {
          return go;
        }
      }
      return GameInstance.Scene[Name];
    }

    protected void Init()
    {
      foreach (GameObject go in this.CollectionNodes)
      {
        go.Enabled = false;
      }
    }

    public GameCutScene(GameCutScene BaseCutScene)
      : base(BaseCutScene)
    {
      this.Commands = BaseCutScene.Commands;
      this.Init();
    }

    public GameCutScene(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
      : base(GameInstance, breader, ItemName)
    {
      int Count = breader.ReadInt32();
      for (int i = 0; i < Count; ++i)
      {
        this.Commands.Add(GameCutSceneCommand.Load(GameInstance, this, breader));
      }
      this.Init();
    }

    public override void Write(BinaryWriter bwriter)
    {
      base.Write(bwriter);
      bwriter.Write(this.Commands.Count);
      for (int i = 0; i < this.Commands.Count; ++i)
      {
        this.Commands[i].Write(bwriter);
      }
    }
  }
}
