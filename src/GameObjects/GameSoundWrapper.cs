/*
 * Wraps one named sound asset and loads it through the game's sound player when built with a
 * non-empty name; Play reloads it on demand. SoundID −1 marks an unloaded sound, and each playback
 * call checks it first, so an empty name or a freed sound does nothing. Only the name is
 * serialized.
 */
using System.IO;

namespace GameObjects
{
    public class SoundWrapper
    {
        public EntityNameStruct Name;

        private GameInstance GameInstance;

        /// <summary>
        /// Sound player handle; −1 means not loaded.
        /// </summary>
        private int SoundID = -1;
        /// <summary>
        /// Resolved once and cached, so a reload after Dispose skips the lookup.
        /// </summary>
        private string filename;

        public SoundWrapper( GameInstance GameInstance, EntityNameStruct Name )
        {
            this.GameInstance = GameInstance;
            this.Name = Name;
            if ( IsValid )
                Initialize();
        }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty( Name.Name ); }
        }

        public void Initialize()
        {
            if ( IsValid )
            {
                if ( filename == null )
                    filename = Name.GetFile( GameInstance, GameItemTypes.Sound );
                SoundID = GameInstance.SoundPlayer.LoadSound( filename );
            }
        }

        public bool IsPlaying
        {
            get
            {
                if ( SoundID < 0 )
                    return false;
                return GameInstance.SoundPlayer.SoundIsPlaying( SoundID );
            }
        }

        public void Play( bool Loop )
        {
            Play( Loop, false );
        }

        /// <summary>
        /// Lazily reloads a valid sound that was never loaded or was freed, then plays it only if a
        /// handle was obtained.
        /// </summary>
        public void Play( bool Loop, bool EnablePlayCheck )
        {
            if ( SoundID < 0 && IsValid )
            {
                Initialize();
            }
            if ( SoundID >= 0 )
                GameInstance.SoundPlayer.PlaySound( SoundID, Loop, EnablePlayCheck );
        }

        public void Reset()
        {
            if ( SoundID >= 0 )
                GameInstance.SoundPlayer.ResetSound( SoundID );
        }

        public void Stop()
        {
            if ( SoundID >= 0 )
                GameInstance.SoundPlayer.StopSound( SoundID );
        }

        /// <summary>
        /// Resets the handle to −1 so that a later Play reloads the same file.
        /// </summary>
        public void Dispose()
        {
            if ( SoundID >= 0 )
            {
                GameInstance.SoundPlayer.FreeSound( SoundID );
                SoundID = -1;
            }
        }

        /// <summary>
        /// Reads only the name that Write stores, then loads the sound if the name is valid.
        /// </summary>
        public SoundWrapper( BinaryReader breader, GameInstance GameInstance )
        {
            this.GameInstance = GameInstance;
            Name = new EntityNameStruct( breader );

            if ( IsValid )
                Initialize();
        }

        public void DebugLoopTest()
        {
            if ( IsValid )
                GameInstance.SoundPlayer.DebugLoopTest( SoundID );
        }

        public void Write( BinaryWriter bwriter )
        {
            Name.Write( bwriter );
        }
    }
}
