/*
 * Cut-scene command that loads a named sound and plays it once. It reports finished only when the
 * sound player's completion callback fires, and it frees the sound at that point. Its saved form
 * is the base command header followed by the sound's entity name.
 */
using GameObjects;
using MadSoundDefinitions;
using System;
using System.IO;

namespace GameObjectCollections.CutScene.CutSceneCommands
{
    public class PlaySound : GameCutSceneCommand
    {

        public EntityNameStruct SoundName;
        
        int SoundID;

        public PlaySound(GameInstance GameInstance, GameCutScene GameCutScene) 
            : base(GameInstance, GameCutScene)
        {
            // The delegate is kept in a field, so the same instance is passed to the sound player
            // on every run.
            OnSoundFinishedDel = OnSoundFinished;
        }
        public override GameCutSceneCommandTypes Command
        {
            get { return GameCutSceneCommandTypes.PlaySound; }
        }

        protected override void RunCommand(Guid CameraLock)
        {
            // Loads the sound on every run and stores the ID that OnSoundFinished later frees.
            SoundID = GameInstance.SoundPlayer.LoadSound(GameFileUtilities.GetItemFileName(SoundName, GameItemTypes.Sound, GameInstance));
            GameInstance.SoundPlayer.PlaySound(SoundID, false, OnSoundFinishedDel);
        }
        SoundFinishedDelegate OnSoundFinishedDel;
        void OnSoundFinished()
        {
            GameInstance.SoundPlayer.FreeSound(SoundID);

            finished = true;
        }

        bool finished = false;
        protected override bool Finished
        {
            get { return finished; }
        }

        public override string GetString()
        {
            return string.Format("PlaySound {0}",SoundName.GetString());
        }

        /// <summary>
        /// Clearing the flag lets the command play and wait again after the cut scene is reset.
        /// </summary>
        protected override void OnReset()
        {
            finished = false;
        }

        public PlaySound(GameInstance GameInstance, GameCutScene GameCutScene, BinaryReader breader) 
            : base(GameInstance, GameCutScene, breader)
        {
            // Must read in the same order that Write writes: the base header first, then the name.
            SoundName = new EntityNameStruct(breader);
            OnSoundFinishedDel = OnSoundFinished;
        }
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            SoundName.Write(bwriter);
        }
    }
}
