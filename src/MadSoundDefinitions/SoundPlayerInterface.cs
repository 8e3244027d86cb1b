/*
 * LoadSound returns an int ID that the other per-sound calls take and that FreeSound releases;
 * Animate receives the elapsed time and the listener's position, facing, up direction and
 * velocity.
 */
using Base3DWrappers;

namespace MadSoundDefinitions
{
	public interface SoundPlayerInterface
	{
		#region Sounds
		int LoadSound( string SoundFile );
		void FreeSound( int SoundID );
		void PlaySound( int SoundID, bool Looping, bool EnablePlayCheck );
		void PlaySound( int SoundID, bool Looping, SoundFinishedDelegate Del );
		void ResetSound( int SoundID );
		void StopSound( int SoundID );
		bool SoundIsPlaying( int SoundID );
		void DebugLoopTest( int SoundID );
		#endregion

		#region All Sounds
		void Animate( float SecondsElapsed, Vector3Class listenerPos, Vector3Class listeningFacingDir, Vector3Class listeningUpDir, Vector3Class listeningVelocity );
		void PauseActiveSounds();
		void ResumePausedSounds();
		void StopPausedSounds();
		#endregion
	}
}
