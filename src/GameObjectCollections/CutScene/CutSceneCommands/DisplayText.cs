/*
 * Shows text, with an optional texture name, in the scene under a fresh display ID, and finishes
 * when a timer event fires after DisplayTime seconds. RunCommand schedules OnDisplayFinished on
 * the game's event timer and then registers the text. The callback clears that display ID and sets
 * the finished flag. OnReset clears the last ID and resets the flag so the command can run again.
 */
using System;
using System.IO;
using GameObjects;
using Base3DWrappers;
using Utilities;
using static GameObjects.EventTimer;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class DisplayText : GameCutSceneCommand
    {
        public EntityNameStruct FontName;
        public Vector2Class Position;
        public Vector2Class Size;
        public Vector2Class Text_Size;
        public float DisplayTime;
        public string Text;
        EventTimerElapsedDelegateF OnDisplayFinishedDel;
        public string TextureName = "";
        Guid DisplayID;
        bool finished;

        public DisplayText(GameInstance GameInstance, GameCutScene GameCutScene)
            : base(GameInstance, GameCutScene)
        {
            // The callback is kept in a field, so one delegate instance is passed to every
            // AddEvent call.
            OnDisplayFinishedDel = OnDisplayFinished;
        }
        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.DrawText; }
        }
        protected override void RunCommand(Guid CameraLock)
        {
            GameInstance.EventTimer.AddEvent(OnDisplayFinishedDel, DisplayTime);
            // A new ID for each run ties the later ClearText call to this run's text only.
            DisplayID = Guid.NewGuid();

            GameInstance.Scene.SetDisplayText(Text, TextureName, FontName, Position, Size, Text_Size, DisplayID);
        }

        private void OnDisplayFinished()
        {
            GameInstance.Scene.ClearText(DisplayID);
            finished = true;
        }

        protected override bool Finished
        {
            get { return finished; }
        }

        public override string GetString()
        {
            return string.Format("Display Text {0}", Text);
        }

        protected override void OnReset()
        {
            GameInstance.Scene.ClearText(DisplayID);
            finished = false;
        }

        public DisplayText(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader)
            : base(GameInstance, GameCutScene, breader)
        {
            // Field order must match Write: font name, position, size, text size, display time,
            // text, then texture name.
            FontName = new EntityNameStruct(breader);
            Position = SerialUtilities.ReadVector2(breader);
            Size = SerialUtilities.ReadVector2(breader);
            Text_Size = SerialUtilities.ReadVector2(breader);
            DisplayTime = breader.ReadSingle();
            Text = breader.ReadString();
            TextureName = breader.ReadString();
            OnDisplayFinishedDel = OnDisplayFinished;
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            FontName.Write(bwriter);
            SerialUtilities.Write(bwriter, Position);
            SerialUtilities.Write(bwriter, Size);
            SerialUtilities.Write(bwriter, Text_Size);
            bwriter.Write(DisplayTime);
            bwriter.Write(Text);
            bwriter.Write(TextureName);
        }
    }
}
