/*
 * Holds the services one running game shares (physics world, render controller, sound player,
 * content loader, event timer, scene, vibration and achievement hooks) and exposes them as
 * properties. It also counts objects being loaded. It runs a handshake between the caller that
 * locks the physics thread and any extra threads. Each extra thread registers with AddExtraThread
 * and reports through SetThreadWaiting. Setting PhysicsThreadLocked to true blocks the setter
 * until every registered thread reports waiting.
 */
using EvteLor.Definitions;
using MadPhysicsDefinitions;
using MadSoundDefinitions;
using Base3DWrappers;
using System.Collections.Generic;

namespace GameObjects
{
    public class GameInstance
    {
        public float MouseSensitivity = 0.5f;
        public float KeySensitivity = 0.5f;
        public SceneBase Scene;

        public VibrateInterface Vibrato;
        public AchievementInterface Achievement;

        public string CurrentLoadingObject = "";
   
        private PhysicsWorld physicsWorld;
        private RenderControllerInterface renderController;
        private SoundPlayerInterface soundPlayer;
        private string contentDirectory;
        private EventTimer eventTimer;
        private BinaryContentLoaderInterface binaryContentLoader;

        /// <summary>
        /// Holds one flag per registered extra thread, indexed by the value AddExtraThread
        /// returned; true means that thread is waiting. The list also serves as the lock object for
        /// all access to it.
        /// </summary>
        private List<bool> ExtraThreadsWaiting = new List<bool>();
       
        private int CurrentGameObectLoadingCount;

        public GameInstance(
            RenderControllerInterface RenderController, 
            PhysicsWorld PhysicsWorld,
            SoundPlayerInterface SoundPlayer,
            string ContentDirectory,
            BinaryContentLoaderInterface BinaryContentLoader,
            VibrateInterface Vibrato, AchievementInterface Achievement)
        {
            this.binaryContentLoader = BinaryContentLoader;
            this.renderController = RenderController;
            this.physicsWorld = PhysicsWorld;
            this.soundPlayer = SoundPlayer;
            this.contentDirectory = ContentDirectory;
            this.eventTimer = new EventTimer();
            // SceneBase receives this instance before Vibrato and Achievement are assigned.
            this.Scene = new SceneBase(this);
            this.Vibrato = Vibrato;
            this.Achievement = Achievement;
        }


        public PhysicsWorld PhysicsWorld { get { return this.physicsWorld; } }
        public SoundPlayerInterface SoundPlayer { get { return this.soundPlayer; } }

        public RenderControllerInterface RenderController { get { return this.renderController; } }
        public string ContentDirectory { get { return this.contentDirectory; } }
        public EventTimer EventTimer { get { return this.eventTimer; } }

        public BinaryContentLoaderInterface BinaryContentLoader { get { return this.binaryContentLoader; } }

        public int CurrentLoadingCount { get { return this.CurrentGameObectLoadingCount; } }

        public void CurrentLoadingCount_Incr(EntityNameStruct ItemName)
        {
            this.CurrentGameObectLoadingCount++;
        }

        public void CurrentLoadingCount_Decr(EntityNameStruct ItemName)
        {
            this.CurrentGameObectLoadingCount--;
        }
        public void CurrentLoadingCount_Clear() 
        {
            this.CurrentGameObectLoadingCount = 0;
        }

        /// <summary>
        /// Indicates the Physics Thread has been locked.
        /// Setting this to false will effectively "release" the lock.
        /// </summary>
        private bool physicsThreadLocked;
        public bool PhysicsThreadLocked 
        {
            get { return physicsThreadLocked; }
            // The setter spins without sleeping. Each pass rechecks the flag, so another thread
            // setting it to false ends the wait. With no extra threads registered, the loop exits
            // on its first pass. Setting false returns at once.
            set 
            {
                physicsThreadLocked = value;
                while (physicsThreadLocked)
                {
                    // The lock is released between passes so extra threads can update their flags.
                    lock (ExtraThreadsWaiting)
                    {
                        bool Continue = true;
                        for (int i = 0; i < ExtraThreadsWaiting.Count; i++)
                        {
                            if (!ExtraThreadsWaiting[i])
                            {
                                Continue = false;
                                break;
                            }
                        }
                        if (Continue)
                        {
                            break;
                        }
                    }
                }
            }
        }

        public bool AnimateThreadLocked;

        public int AddExtraThread()
        {
            lock(ExtraThreadsWaiting)
            {
                ExtraThreadsWaiting.Add(false);
                // The returned index is the thread's slot for SetThreadWaiting; slots are never
                // removed, so indices stay stable.
                return ExtraThreadsWaiting.Count - 1;
            }
        }

        public void SetThreadWaiting(int Index, bool Waiting)
        {
            lock (ExtraThreadsWaiting)
            {
                ExtraThreadsWaiting[Index] = Waiting;
            }
        }
    }
}
