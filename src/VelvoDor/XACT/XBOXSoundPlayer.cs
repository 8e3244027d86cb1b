/*
 * Plays sounds through XACT using one AudioEngine, a SoundBank of cues, a fixed wave bank, a
 * streaming wave bank and an optional per-level wave bank. Each loaded sound becomes a
 * SoundResource naming a cue, stored in LoadedSounds with its index returned as the ID; cues are
 * fetched only when a sound plays. Animate updates the engine, lets every resource maintain its
 * cue, and copies the listener vectors. Pausing, resuming and stopping act on all resources
 * through their Internal_* methods.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Utilities;
using MadSoundDefinitions;
using Base3DWrappers;

namespace VelvoDor.XACT
{
	public class XBOXSoundPlayer : SoundPlayerInterface
	{
		AudioEngine device;
		SoundBank SoundBank;
		WaveBank WaveBank;
		WaveBank StreamingWaveBank;
		WaveBank LevelWaveBank;

		string[] LevelWaveBankFiles;

		AudioListener Listener;

		ExtendableArray<SoundResource> LoadedSounds = new ExtendableArray<SoundResource>();


		public XBOXSoundPlayer( string SettingsFile, string SoundBankFile, string WaveBankFile, string StreamingWaveBankFile, string[] LevelWaveBankFiles )
		{
			InitializeDevice( SettingsFile, SoundBankFile, WaveBankFile, StreamingWaveBankFile, LevelWaveBankFiles );
		}

		/// <summary>
		/// Opens the settings, the sound bank and the in-memory wave bank, then the streaming bank
		/// with the four-argument constructor. The level bank stays empty until PrepForLevel, and
		/// the engine gets a first Update.
		/// </summary>
		private void InitializeDevice( string SettingsFile, string SoundBankFile, string WaveBankFile, string StreamingWaveBankFile, string[] LevelWaveBankFiles )
		{
			this.device = new AudioEngine( SettingsFile );
			this.SoundBank = new SoundBank( device, SoundBankFile );
			this.WaveBank = new WaveBank( device, WaveBankFile );
			this.StreamingWaveBank = new WaveBank( device, StreamingWaveBankFile, 0, 16 );
			this.LevelWaveBank = null;
			this.LevelWaveBankFiles = LevelWaveBankFiles;
			
			this.Listener = new AudioListener();

			this.device.Update();
		}


		/// <summary>
		/// Releases the previous level's bank before loading the next; LevelIndex must index
		/// LevelWaveBankFiles, and a null entry leaves no level bank loaded.
		/// </summary>
		public void PrepForLevel( int LevelIndex )
		{
			if ( LevelWaveBank != null )
			{
				LevelWaveBank.Dispose();
				LevelWaveBank = null;
			}
			if ( LevelWaveBankFiles[LevelIndex] != null )
			{
				LevelWaveBank = new WaveBank( device, LevelWaveBankFiles[LevelIndex] );
			}
		}

		/// <summary>
		/// Fills the first null slot left by FreeSound before growing the array, so freed IDs are
		/// reused.
		/// </summary>
		int InsertSoundResource( SoundResource SoundResource )
		{
			lock ( LoadedSounds )
			{
				for ( int i = 0; i < LoadedSounds.Count; i++ )
				{
					if ( LoadedSounds[i] == null )
					{
						LoadedSounds[i] = SoundResource;
						return i;
					}
				}
				LoadedSounds.Add( SoundResource );
				return LoadedSounds.Count - 1;
			}
		}
		/// <summary>
		/// Strips the directory, the last four characters and the case: "Sounds/Boom.wav" becomes
		/// "Boom.wav", then "Boom", then "boom". With no separator LastIndexOfAny returns -1, so
		/// the whole name is kept.
		/// </summary>
		string DecodeSoundName( string SoundFile )
		{
			SoundFile = SoundFile.Substring( SoundFile.LastIndexOfAny( new char[] { '\\', '/' } ) + 1 );
			SoundFile = SoundFile.Substring( 0, SoundFile.Length - 4 );
			return SoundFile.ToLower();
		}

		/// <summary>
		/// Never returns -1, because the cue name is only looked up in the sound bank when Play
		/// fetches the cue.
		/// </summary>
		public int LoadSound( string SoundFile )
		{
			SoundResource SoundResource = new SoundResource( SoundBank, DecodeSoundName( SoundFile ) );
			return InsertSoundResource( SoundResource );
		}

		public int LoadSound( string SoundFile, PositionUpdateableSoundSource PhysSource )
		{
			SoundResource SoundResource = new SoundResource( SoundBank, DecodeSoundName( SoundFile ), PhysSource );
			return InsertSoundResource( SoundResource );
		}

		public int LoadSound( string SoundFile, Vector3Class SourcePosition )
		{
			SoundResource SoundResource = new SoundResource( SoundBank, DecodeSoundName( SoundFile ), SourcePosition );			
			return InsertSoundResource( SoundResource );
		}

		public void FreeSound( int SoundID )
		{
			lock ( LoadedSounds )
			{
				OnSoundFinished( SoundID );
				LoadedSounds[SoundID].Dispose();
				LoadedSounds[SoundID] = null;
			}
		}

		public void PlaySound( int SoundID, bool Looping, bool EnablePlayCheck )
		{
			LoadedSounds[SoundID].Play( Looping, EnablePlayCheck );
			OnSoundFinished( SoundID );
		}

		public void PlaySound( int SoundID, bool Looping, SoundFinishedDelegate Del )
		{
			throw new Exception( "sound finished not implemented" );
		}

		public void ResetSound( int SoundID )
		{
			LoadedSounds[SoundID].Reset();
			OnSoundFinished( SoundID );
		}

		public void StopSound( int SoundID )
		{
			LoadedSounds[SoundID].Stop();
			OnSoundFinished( SoundID );
		}

		public bool SoundIsPlaying( int SoundID )
		{
			return LoadedSounds[SoundID].IsPlaying;
		}
		public int GetSoundVolume( int SoundID )
		{
			return LoadedSounds[SoundID].Volume;
		}
		public void SetSoundVolume( int SoundID, int Volume )
		{
			LoadedSounds[SoundID].Volume = Volume;
		}

		private void OnSoundFinished( int SoundID )
		{
		}

		/// <summary>
		/// Zeroes the shared playing counter before the loop so each resource's Animate recounts
		/// this frame's playing sounds.
		/// </summary>
		public void Animate( float SecondsElapsed, Vector3Class listenerPos, Vector3Class listeningFacingDir, Vector3Class listeningUpDir, Vector3Class listeningVelocity )
		{
			device.Update();
			SoundResource.PlayingSounds = 0;
			lock ( LoadedSounds )
			{
				for ( int i = 0; i < LoadedSounds.Count; i++ )
				{
					if ( LoadedSounds[i] != null )
					{
						LoadedSounds[i].Animate();
					}
				}
			}
			//update the listener's position
			Listener.Position = listenerPos.BaseVector;
			Listener.Forward = listeningFacingDir.BaseVector;
			Listener.Up = listeningUpDir.BaseVector;
			Listener.Velocity = listeningVelocity.BaseVector;
		}

		/// <summary>
		/// Only resources that report playing are marked internally paused, so ResumePausedSounds
		/// and StopPausedSounds act on just those.
		/// </summary>
		public void PauseActiveSounds()
		{
			for ( int i = 0; i < LoadedSounds.Count; i++ )
			{
				if ( LoadedSounds[i] != null && LoadedSounds[i].IsPlaying )
				{
					LoadedSounds[i].Internal_Pause();
				}
			}
		}
		public void ResumePausedSounds() //this ignores order they were paused in
		{
			for ( int i = 0; i < LoadedSounds.Count; i++ )
			{
				if ( LoadedSounds[i] != null && LoadedSounds[i].Internal_IsPaused )
				{
					LoadedSounds[i].Internal_UnPause();
				}
			}
		}
		public void StopPausedSounds()
		{
			for ( int i = 0; i < LoadedSounds.Count; i++ )
			{
				if ( LoadedSounds[i] != null && LoadedSounds[i].Internal_IsPaused )
				{
					LoadedSounds[i].Internal_Stop();
				}
			}
		}

		public void DebugLoopTest( int SoundID )
		{
			LoadedSounds[SoundID].testo( true );
		}

		public bool Mute
		{
			set
			{
				throw new NotImplementedException();
			}
			get
			{
				return false;
			}
		}


		public string[] GetLoadedSounds()
		{
			throw new NotImplementedException();
		}
	}
}
