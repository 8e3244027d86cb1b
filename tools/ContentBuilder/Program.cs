using System;
using System.Collections.Generic;
using System.IO;
using Base3DWrappers;
using EvteLor.Definitions.MadFont;
using EvteLor.Definitions.MadShaders;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.PowerUp;
using GameObjectCollections.CharacterController.StateMachine.States;
using GameObjects;

namespace ContentBuilder
{
    /// <summary>
    /// Writes the placeholder content that the start of the game reads: blank where it is art.
    /// Run from the repository root: dotnet run --project tools/ContentBuilder
    /// </summary>
    static class Program
    {
        #region What the start reads

        // Content/MadContent/Textures/Standard/NAME.xnb, read through MadRenderer.LoadStandardTexture (008 TextureManager)
        static readonly string[] StandardTextures = new string[]
        {
            // 003 Intro_Component
            "MENU_Company_Screen", "MENU_Mad_Physics", "MENU_Mad_Game_Engine", "MENU_Loading_Screen_Initial", "sp_start_screen",
            // 003 Loading_Component
            "MENU_Loading_Screen_loaded", "now_loading",
            // 003 SilentMassage_Component
            "sp_massage", "sp_massage_med", "sp_massage_high",
            // 003 ConfirmQuit_Component
            "MENU_Confirm_quit_YES", "MENU_Confirm_quit_NO",
            // 003 LevelStartScreen_Component
            "text_Survival_intro",
            // 003 BuyMe_Component (the intro shows it in trial mode)
            "sp_PUMP_UP_001", "sp_PUMP_UP_002", "sp_PUMP_UP_003",
            // 003 PauseMenu_Component
            "sp_player1pause", "sp_player2pause",
            // 003 Tips_Component
            "sp_Tip_001", "sp_Tip_002", "sp_Tip_003", "sp_Tip_004", "sp_Tip_005", "sp_Tip_006",
            // 003 CHUD (LevelRunningBase.Init)
            "sp_score_dock", "select_pistol", "select_shotgun", "select_chaingun", "select_sniper", "HUD_dollar", "HUD_timer_dock",
            "sp_wavetext", "sp_bonustext", "HUD_PressStart", "HUD_YouAreDead", "sniper_lock",
            "HUD_numbers_000", "HUD_numbers_001", "HUD_numbers_002", "HUD_numbers_003", "HUD_numbers_004",
            "HUD_numbers_005", "HUD_numbers_006", "HUD_numbers_007", "HUD_numbers_008", "HUD_numbers_009",
            // 002 Game1 debug text background (GameTextManager.RenderText)
            "Bag_Bump",
            // 005 GameTextManager: the textures of the fonts below
            "MojiFont", "HollywoodFont",
            // 003 Controls_Component, HighScores_Component, SurvivalLevelSelectionMenu_Component, DeathMenu_Component
            "sp_controls", "sp_MENU_HighScoresBG", "SP_level_locked", "final_death_screen",
            // 003 Loading_Component's text background (GameTextManager.RenderText)
            "WhiteParticle2",
            // the menus below (004 GameMenu)
            Menus.BackgroundTexture, Menus.CursorTexture,
        };

        // MadContent/MojiWorldContent/Collection/Menu/survivalpack1/NAME.mcl in the archive (004 BaseCollection.Create): the
        // menus that 003's components build in Init, with the item names that they ask for
        static readonly string[][] MenuItems = new string[][]
        {
            // StartMenu_Component (MainLoop takes every result but SurvivalPlay)
            new string[] { "survivalpackstartmenu", "Play", "Massage", "HighScores", "Help", "Purchase", "AlertFriend", "Exit" },
            // HelpAndOptionsMenu_Component
            new string[] { "HelpAndOptionsMenu", "Resume", "Help", "Tips", "SoundOn", "SoundOff", "VibrateAll", "VibrateSome", "VibrateFew", "VibrateNone", "AlertFriend" },
            // PauseMenu_Component
            new string[] { "PauseMenu", "Resume", "Help", "Tips", "HighScores", "SoundOn", "SoundOff", "VibrateAll", "VibrateSome", "VibrateFew", "VibrateNone", "AlertFriend", "Quit" },
            // DeathMenu_Component, ExitMenu_Component
            new string[] { "DeathMenu", "Yes", "No" },
            new string[] { "ExitMenu", "Yes", "No" },
            // SurvivalLevelSelectionMenu_Component: one item per level, named by its number (GameMainLoop.Levels + 1)
            new string[] { "SurvivalPack1LevelSelectionMenu", "1", "2", "3" },
        };

        // 003 BonusScreen_Component loads "BonusMode_" + each BonusModes member after None (004 BonusModes)
        static readonly string[] BonusModes = new string[]
        {
            "SniperLock", "PistolLock", "ChaingunLock", "ShotgunLock", "Passifist", "Jaws", "TurretFriends", "Suicidal", "Fear",
            "MarioBros", "ReverseShot", "TurretsInvincible", "NoSpeedRage", "FliessOnly", "InfectionOnly", "TelekinesisOverload",
            "NoTelekinesis", "BoostOnly", "NoPower", "NoBoost", "DestructionOverload", "AttrackAndRun", "DoubbleShootingOverload",
        };

        // Content/MadContent/Textures/Fur/NAME_0.xnb: 003 Loading_Component's animated texture "AnimatedTextureBase" (ShaderInfo.Initialize -> LoadFurTexture)
        static readonly string[] FurTextures = new string[] { "load_shark" };

        // MadContent/MojiWorldContent/Font/NAME.mof in the archive: 005 GameTextManager.RenderText (FontInfo)
        static readonly string[] Fonts = new string[] { "MojiFont", "HollywoodFont" };

        // XACT cues: 001 XBOXSoundPlayer.DecodeSoundName (file name lowercased, no extension) and SoundResource's NAME_looped;
        // the names are those that 003-005 hand to SoundWrapper
        static readonly string[] Cues = new string[]
        {
            "Main_theme", "laugh", "Level_Pause", "zombie_pain", "bonus_warning", "extralife", "Halloween_Intro", "Halloween_Loop1", "Halloween_Loop2",
            "kids_scream_001", "Level_select_music", "silent_massage_music", "cash_register", "final_death_sound", "sniper_lock",
            "WeaponChange", "Heartbeat", "Hit_Metal_Heavy", "Explosion Medium", "Explosion_Big", "BigBot_Active", "BigBot_Death", "BigBot_Hit",
            "Silence_Laugh_1", "Silence_Laugh_2", "Silence_Laugh_3", "Silence_Laugh_4", "Silence_Laugh_5", "Silence_Laugh_6", "Silence_Laugh_7",
        };

        // StandardShaders members that 001-008 use and the rendering branch adds to 007's enum; with the rest of the enum
        // they are the effects the renderer may load (MadRenderer.LoadEffect)
        static readonly string[] AddedShaders = new string[]
        {
            "Fight3D_Deferred_WorldUpdate", "Fight3D_Deferred_Initial_Background", "Fight3D_Deferred_ShadowMapping", "Deferred_ShadowMapping",
            "Fight3D_Lighting", "FightSplatter", "Particle_Quad", "Particle_Snow", "Particle_Spark", "Particle_Water", "Water", "Water_Multi",
            "AnimatedTextureSingle", "ColorOnly", "DRAWPRIMITIVE", "FlatTextureOpaque", "Generic_1_TextureAlpha", "Letter",
            "MenuItemTextureColour", "MotionBlur", "PlaneReflection", "PositionTexture", "SkinningGameObjects", "SpecialLightManager",
            "Standard", "Transparancy1AlphaNoRenderNoLightningTextureNoMesh", "Vcolor_Alpha_PointTex0_Tfactor",
        };

        // effects that the renderer gives arrays of World matrices (StandardInstancedRender, for particle machines)
        static readonly string[] InstancedShaders = new string[] { "Particle_Snow", "Particle_Spark", "Particle_Water" };

        // 004 SilenceController.LoadSilence: MojiWorldContent/Character/Character/Silence/NAME.mcl, one per weapon
        static readonly string[] SilenceCharacters = new string[] { "Silence_HandGun", "Silence_ChainGun", "Silence_ShotGun", "Silence_Sniper" };

        // 004 SilenceController: player 1's body (and, here, the body each character file names); the connections it and
        // its attacks ask for (LaunchBomb, the melee attacks below, the gun accessory); its damage sphere
        static readonly EntityNameStruct SilenceBody = new EntityNameStruct("silencepumpkinhead", "Characters");
        static readonly string[] SilenceConnections = new string[] { "Head", "WeaponR" };

        // the animations that 004 SilenceController.SetDefaultValues names (the sub paths as the code writes them) and those
        // its states and melee attacks play, with their lengths
        static readonly EntityNameStruct WalkDead = new EntityNameStruct("Walk_Dead", "Silence\\General");
        static readonly EntityNameStruct GunRun = new EntityNameStruct("Gun_Run", "Silence\\HandGun");
        static readonly EntityNameStruct PullOutWeapon = new EntityNameStruct("PullOutWeapon", "Silence\\General");
        static readonly EntityNameStruct DeathInAir = new EntityNameStruct("death_in_air", "Silence\\General");
        static readonly EntityNameStruct GunFire = new EntityNameStruct("Gun_Fire", "Silence\\HandGun");
        static readonly EntityNameStruct GunStill = new EntityNameStruct("Gun_Still", "Silence\\HandGun");
        static readonly EntityNameStruct Jump = new EntityNameStruct("Jump", "Silence\\General");
        static readonly EntityNameStruct InAir = new EntityNameStruct("InAir", "Silence\\General");
        static readonly EntityNameStruct Throw = new EntityNameStruct("Throw", "Silence\\General");
        static readonly EntityNameStruct TurnAround = new EntityNameStruct("TurnAround", "Silence\\General");
        static readonly EntityNameStruct Melee = new EntityNameStruct("Melee", "Silence\\General");
        static readonly Dictionary<EntityNameStruct, float> SilenceAnimations = new Dictionary<EntityNameStruct, float>
        {
            // DeathLoopAni plays Walk_Dead from 6 seconds on; Jump outlasts a jump
            { WalkDead, 8f }, { GunRun, 1f }, { PullOutWeapon, 0.3f }, { DeathInAir, 1f }, { GunFire, 0.25f }, { GunStill, 1f },
            { Jump, 1.6f }, { InAir, 1f }, { Throw, 0.5f }, { TurnAround, 0.2f }, { Melee, 0.5f },
        };

        // 004 SilenceController: its guns under Collection/Gun/BODY (BODY: the character node's name), each firing one projectile
        static readonly string[] SilenceGuns = new string[] { "DaGun", "ChainGun", "ShotGun", "SniperRifle" };
        static readonly EntityNameStruct Projectile = new EntityNameStruct("Bullet", "ProjectileAttack");
        static readonly EntityNameStruct ProjectileBody = new EntityNameStruct("Bullet", null);

        // the gun Silence holds, on her hand's connection
        static readonly EntityNameStruct GunAccessory = new EntityNameStruct("Gun", "Accessory");
        static readonly EntityNameStruct GunBody = new EntityNameStruct("Gun", null);

        // 004 SilenceController: its melee attacks under Collection/MeleeAttack/BODY
        static readonly string[] SilenceMelees = new string[] { "HandGunMelee", "ShotGunMelee", "ChainGunMelee", "SniperMelee" };

        // 004 SilenceController: its invincibility sphere and, in InitializeScoring, its combo speech bubbles
        static readonly EntityNameStruct[] SilenceRigidBodies = new EntityNameStruct[]
        {
            new EntityNameStruct("SilenceInvincibilitySphere", null),
            new EntityNameStruct("random_spch_001", "Combo_graphics"), new EntityNameStruct("random_spch_002", "Combo_graphics"),
            new EntityNameStruct("random_spch_003", "Combo_graphics"), new EntityNameStruct("random_spch_004", "Combo_graphics"),
            new EntityNameStruct("random_spch_005", "Combo_graphics"), new EntityNameStruct("random_spch_006", "Combo_graphics"),
            new EntityNameStruct("random_spch_007", "Combo_graphics"), new EntityNameStruct("random_spch_008", "Combo_graphics"),
            new EntityNameStruct("random_spch_009", "Combo_graphics"), new EntityNameStruct("random_spch_010", "Combo_graphics"),
            new EntityNameStruct("random_spch_rage", "Combo_graphics"),
        };

        // 004 SilenceController.InitRage
        static readonly EntityNameStruct RageParticles = new EntityNameStruct("rage", null);

        // 004 SilenceController.InitializeBombos
        static readonly EntityNameStruct Bomb = new EntityNameStruct("TestBomb", "BombAttack");

        // 004 ZombieCharacter: the zombie the levels' EnemyWrapper spawns (BaseCollection.Create), its body, the animations it
        // plays with their lengths, and the speech bubbles ZombieSpeechBubbles loads
        static readonly EntityNameStruct Zombie = new EntityNameStruct("Zombie", "Zombie");
        static readonly EntityNameStruct ZombieBody = new EntityNameStruct("Zombie", "Characters");
        static readonly Dictionary<string, float> ZombieAnimations = new Dictionary<string, float>
        {
            { "Idle", 1f }, { "AttackRun", 1f }, { "QuickPause", 0.4f }, { "Attack", 1f }, { "Hit", 0.3f },
        };
        static readonly string[] SpeechBubbles = new string[] { "Blood", "Brains", "Die", "give_brains", "kill_you" };

        // 004 GamePowerUp: the power-up the levels place (a collection), and its item (a rigid body of the same name)
        static readonly EntityNameStruct OneUp = new EntityNameStruct("OneUp", "PowerUp");

        // 003 Loading_Component: the levels that the level selection chooses, the first the demo's (GameLevel.LoadLevel)
        static readonly string[] Levels = new string[] { "sp_001_lvl_001", "sp_001_lvl_002", "sp_001_lvl_003" };

        #endregion

        static void Main(string[] args)
        {
            string Root = Directory.GetCurrentDirectory();
            while (!File.Exists(Path.Combine(Root, "VexxAndSilence.csproj")))
            {
                Root = Path.GetDirectoryName(Root);
                if (Root == null)
                {
                    throw new Exception("run from inside the repository");
                }
            }
            string Content = Path.Combine(Root, "Content");
            if (Directory.Exists(Content))
            {
                Directory.Delete(Content, true);
            }

            #region Textures

            string Standard = Path.Combine(Content, "MadContent", "Textures", "Standard");
            string Fur = Path.Combine(Content, "MadContent", "Textures", "Fur");
            Directory.CreateDirectory(Standard);
            Directory.CreateDirectory(Fur);
            byte[] BlankTexture = Xnb.BlankTexture2D();
            foreach (string Name in StandardTextures)
            {
                File.WriteAllBytes(Path.Combine(Standard, Name + ".xnb"), BlankTexture);
            }
            foreach (string Name in BonusModes)
            {
                File.WriteAllBytes(Path.Combine(Standard, "BonusMode_" + Name + ".xnb"), BlankTexture);
            }
            foreach (string Name in FurTextures)
            {
                File.WriteAllBytes(Path.Combine(Fur, Name + "_0.xnb"), BlankTexture);
            }

            #endregion

            #region Sounds

            List<string> CueNames = new List<string>();
            foreach (string Cue in Cues)
            {
                CueNames.Add(Cue.ToLower());
                CueNames.Add(Cue.ToLower() + "_looped");
            }
            File.WriteAllBytes(Path.Combine(Content, "Sounds.xgs"), Xact.Xgs());
            File.WriteAllBytes(Path.Combine(Content, "Sound Bank.xsb"), Xact.Xsb("Wave Bank", CueNames));
            File.WriteAllBytes(Path.Combine(Content, "Wave Bank.xwb"), Xact.Xwb("Wave Bank", new byte[Xact.Rate / 20 * 2]));
            File.WriteAllBytes(Path.Combine(Content, "Wave Bank Streaming.xwb"), Xact.Xwb("Wave Bank Streaming"));

            #endregion

            #region Archive

            Moj Archive = new Moj();

            // 008 EffectManager.CreateEffect: Path.Combine(Path.Combine(RootDirectory, "MadContent\\XBoxEffects"), Shader) + ".bin"
            byte[] Plain = EffectBin(Mgfx.Effect(false));
            byte[] Instanced = EffectBin(Mgfx.Effect(true));
            List<string> Shaders = new List<string>(Enum.GetNames(typeof(StandardShaders)));
            foreach (string Shader in AddedShaders)
            {
                if (!Shaders.Contains(Shader))
                {
                    Shaders.Add(Shader);
                }
            }
            foreach (string Shader in Shaders)
            {
                string Key = Path.Combine("MadContent\\XBoxEffects", Shader) + ".bin";
                Archive.Add(Key, Array.IndexOf(InstancedShaders, Shader) >= 0 ? Instanced : Plain);
            }

            // 005 GameFileUtilities.GetItemFileName(Font): ContentDirectory/MojiWorldContent/Font/NAME.mof
            foreach (string Name in Fonts)
            {
                FontInfo Font = new FontInfo();
                Font.FontTexture = Name;
                Font.AsciiAlphabetBegin = 32;
                Font.AsciiAlphabetEnd = 126;
                Font.FontSpacing = new float[Font.AsciiAlphabetEnd - Font.AsciiAlphabetBegin + 1];
                for (int i = 0; i < Font.FontSpacing.Length; i++)
                {
                    Font.FontSpacing[i] = 1f;
                }
                MemoryStream Stream = new MemoryStream();
                Font.Write(new BinaryWriter(Stream));
                Archive.Add(Path.Combine("MadContent", "MojiWorldContent", "Font", Name + ".mof"), Stream.ToArray());
            }

            foreach (string[] Menu in MenuItems)
            {
                string[] Items = new string[Menu.Length - 1];
                Array.Copy(Menu, 1, Items, 0, Items.Length);
                Archive.Add(Path.Combine("MadContent", "MojiWorldContent", "Collection", "Menu", "survivalpack1", Menu[0] + ".mcl"), Menus.Menu(Items));
            }

            foreach (string Name in Levels)
            {
                Archive.Add(ItemFile(GameItemTypes.Level, new EntityNameStruct(Name, "Level\\Survival_Pack_One")), ContentBuilder.Levels.Level(Zombie, OneUp));
            }
            Archive.Add(ItemFile(GameItemTypes.RigidBody, ContentBuilder.Levels.Floor), ContentBuilder.Levels.FloorBody());

            Dictionary<string, EntityNameStruct> ZombieAnimationNames = new Dictionary<string, EntityNameStruct>();
            foreach (string Name in ZombieAnimations.Keys)
            {
                ZombieAnimationNames[Name] = new EntityNameStruct(Name, "Zombie");
                Archive.Add(ItemFile(GameItemTypes.Animation, ZombieAnimationNames[Name]), Characters.Animation(Name, ZombieAnimations[Name]));
            }
            Archive.Add(ItemFile(GameItemTypes.Collection, Zombie), Zombies.Zombie(ZombieBody, ZombieAnimationNames));
            Archive.Add(ItemFile(GameItemTypes.AnimatedBody, ZombieBody), Characters.AnimatedBody(Vector3Class.Create(0.6f, 1.8f, 0.6f), "Body"));
            foreach (string Name in SpeechBubbles)
            {
                Archive.Add(ItemFile(GameItemTypes.RigidBody, new EntityNameStruct(Name, "SpeechBubbles")), Attacks.RigidBody(1f));
            }
            Archive.Add(ItemFile(GameItemTypes.Collection, OneUp), Zombies.PowerUp(OneUp, GamePowerUp.PowerUpTypes.OneUp));
            Archive.Add(ItemFile(GameItemTypes.RigidBody, OneUp), Attacks.RigidBody(Attacks.Sphere(0.4f), 0f));

            // the player character (005 GameFileUtilities.GetItemFileName: MojiWorldContent/TYPE/SUBPATH/NAME.EXTENSION)
            foreach (string Name in SilenceCharacters)
            {
                Archive.Add(ItemFile(GameItemTypes.Character, new EntityNameStruct(Name, Path.Combine("Character", "Silence"))),
                    Characters.Character(SilenceBody, SilenceStateMachine(Name == "Silence_ChainGun")));
            }
            Archive.Add(ItemFile(GameItemTypes.AnimatedBody, SilenceBody), Characters.AnimatedBody(Vector3Class.Create(0.6f, 1.8f, 0.6f), "Body", SilenceConnections));
            foreach (EntityNameStruct Animation in SilenceAnimations.Keys)
            {
                Archive.Add(ItemFile(GameItemTypes.Animation, Animation), Characters.Animation(Animation.Name, SilenceAnimations[Animation]));
            }
            foreach (string Gun in SilenceGuns)
            {
                Archive.Add(ItemFile(GameItemTypes.Collection, new EntityNameStruct(Gun, Path.Combine("Gun", SilenceBody.Name))), Attacks.Gun(Projectile, GunAccessory, SilenceConnections[1]));
            }
            Archive.Add(ItemFile(GameItemTypes.Collection, GunAccessory), Attacks.Accessory(GunBody, SilenceConnections[1]));
            Archive.Add(ItemFile(GameItemTypes.RigidBody, GunBody), Attacks.RigidBody(0.1f));
            Archive.Add(ItemFile(GameItemTypes.Collection, Projectile), Attacks.Projectile(ProjectileBody));
            Archive.Add(ItemFile(GameItemTypes.RigidBody, ProjectileBody), Attacks.RigidBody(Attacks.Sphere(0.1f), 0.1f));
            Archive.Add(ItemFile(GameItemTypes.Collection, Bomb), Attacks.Bomb(ProjectileBody));
            Archive.Add(ItemFile(GameItemTypes.ParticleMachine, RageParticles), Attacks.ParticleMachine());
            foreach (EntityNameStruct Body in SilenceRigidBodies)
            {
                Archive.Add(ItemFile(GameItemTypes.RigidBody, Body), Attacks.RigidBody(1f));
            }
            foreach (string MeleeAttack in SilenceMelees)
            {
                Archive.Add(ItemFile(GameItemTypes.Collection, new EntityNameStruct(MeleeAttack, Path.Combine("MeleeAttack", SilenceBody.Name))), Attacks.Melee(SilenceConnections[1], Program.Melee));
            }

            // 008 MeshManager.GetFileName: ContentDirectory + "\\Meshes" + "\\" + NAME + ".mom", a name that keys the archive
            Archive.Add("MadContent\\Meshes\\" + Attacks.Mesh + ".mom", Attacks.Triangle());

            File.WriteAllBytes(Path.Combine(Content, "MadContent.moj"), Archive.ToArray());

            #endregion

            Console.WriteLine("wrote " + Content);
        }

        /// <summary>
        /// One of Silence's four state machines (a gun each, 004 SilenceController), of the game's Silence states: she walks
        /// and fires on X, aims standing on RB, fires on RT (the chain gun for as long as it is held), turns and fires back
        /// on B, jumps on A, throws a grenade on Y, and strikes in melee when X is pressed with an enemy close in front
        /// (GameCharacter.AttackIsUrgentCheck).
        /// </summary>
        static CharacterStateMachine SilenceStateMachine(bool AutoFire)
        {
            CharacterState Fire = AutoFire
                ? Characters.State<SilenceAutoFireState>("Fire").Plays("LoopFireAnimation", GunFire).Plays("OverHeatAnimation", GunStill)
                    .On(TransitionEventTypes.LockOnButtonRelease, "Walk")
                : Characters.State<SilenceSingleFireState>("Fire").On(TransitionEventTypes.StateFinished, "Walk");
            Fire.Plays("SingleAnimation", GunFire).Set("FireTime", 0.05f).Set("StraightFire", true);

            List<CharacterState> States = new List<CharacterState>
            {
                Characters.State<SilenceSmoothWalkState>("Walk").Plays("WalkAnimation", GunRun).Plays("FireAnimation", GunFire)
                    .Set("MaxMoveSpeed", 4f)
                    .On(TransitionEventTypes.JumpButtonPress, "Jump").On(TransitionEventTypes.GrenadeButtonPress, "Grenade")
                    .On(TransitionEventTypes.AttackButtonPress_Urgent, "Melee").On(TransitionEventTypes.ReverseAttackButtonPress, "ReverseFire")
                    .On(TransitionEventTypes.HoldButtonPress, "Aim").On(TransitionEventTypes.LockOnButtonPress, "Fire"),
                Characters.State<SilenceSmoothStillFireState>("Aim").Plays("StillAnimation", GunStill).Plays("FireAnimation", GunFire)
                    .Plays("OverHeatAnimation", GunStill).Set("AutoFire", AutoFire)
                    .On(TransitionEventTypes.HoldButtonRelease, "Walk").On(TransitionEventTypes.JumpButtonPress, "Jump")
                    .On(TransitionEventTypes.GrenadeButtonPress, "Grenade"),
                Fire,
                // the jump's impulse up comes 0.05 s in; it lasts till she lands (after 0.5 s of falling GameCharacter
                // reports leaving the ground, then the contact's begin) or its animation ends
                Characters.State<SilenceJumpState>("Jump").Plays("SingleAnimation", Jump).Plays("LoopAnimation", InAir)
                    .Set("VelocityTime", 0.05f).Set("VelocityIncreaseY", 7f).Set("AnalogueResponseSpeed", 4f)
                    .On(TransitionEventTypes.ContactGroundBegin, "Walk").On(TransitionEventTypes.StateFinished, "Walk"),
                Characters.State<SilenceThrowGrenadeState>("Grenade").Plays("SingleAnimation", Throw).Set("ThrowTime", 0.2f)
                    .On(TransitionEventTypes.StateFinished, "Walk"),
                Characters.State<SilenceMeleeState>("Melee").On(TransitionEventTypes.StateFinished, "Walk"),
                Characters.State<SilenceReverseFireWalkState>("ReverseFire").Plays("WalkAnimation", GunRun).Plays("FireAnimation", GunFire)
                    .Plays("TurnInAnimation", TurnAround).Set("MaxMoveSpeed", 3f)
                    .On(TransitionEventTypes.AttackButtonPress, "Walk").On(TransitionEventTypes.JumpButtonPress, "Jump")
                    .On(TransitionEventTypes.GrenadeButtonPress, "Grenade"),
            };
            return new CharacterStateMachine(null, null, States, "Walk");
        }

        /// <summary>
        /// The archive name of an item, as 005 GameFileUtilities.GetItemFileName makes it under the content root.
        /// </summary>
        static string ItemFile(GameItemTypes Type, EntityNameStruct Item)
        {
            string Directory = Path.Combine("MadContent", "MojiWorldContent", Type.ToString());
            if (!string.IsNullOrEmpty(Item.SubPath))
            {
                Directory = Path.Combine(Directory, Item.SubPath);
            }
            return Path.Combine(Directory, Item.Name + "." + GameFileUtilities.GetItemExtension(Type));
        }

        /// <summary>
        /// An effect file as 008 EffectManager.CreateEffect reads it: has technique, [technique], length, MGFX code.
        /// </summary>
        static byte[] EffectBin(byte[] Code)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Stream);
            W.Write(false);
            W.Write(Code.Length);
            W.Write(Code);
            return Stream.ToArray();
        }
    }
}
