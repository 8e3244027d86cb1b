/*
 * Plays sounds through XNA SoundEffect objects and hands callers integer IDs that index the
 * LoadedSounds list. Loading goes through a cache of reference-counted wrappers keyed by file
 * name, so several IDs can share one SoundEffect; FreeSound disposes the resource and nulls its
 * slot for reuse. Per-ID completion callbacks are kept in SoundFinishedDelegates and fired once by
 * OnSoundFinished, either when another call on that ID arrives or when Animate finds the sound no
 * longer playing. Animate must be called for stopped instances to be released and for those
 * callbacks to fire.
 */
using System;
using System.Collections.Generic;
using MadSoundDefinitions;
using Microsoft.Xna.Framework.Audio;
using Base3DWrappers;
using Microsoft.Xna.Framework;

namespace VelvoDor.SoundEffectVersion
{
	public class XBOXSoundPlayer : SoundPlayerInterface
	{
		Dictionary<string, SoundEffectWrapper> bufferCache = new Dictionary<string, SoundEffectWrapper>();
		List<SoundResource> LoadedSounds = new List<SoundResource>();
		Dictionary<int, SoundFinishedDelegate> SoundFinishedDelegates = new Dictionary<int, SoundFinishedDelegate>();

		protected BinaryContentLoaderInterface BinaryContentLoader;
		public XBOXSoundPlayer( BinaryContentLoaderInterface BinaryContentLoader )
		{
			this.BinaryContentLoader = BinaryContentLoader;
		}

		public void PrepForLevel( int LevelIndex )
		{
		}

		/// <summary>
		/// Loads the effect when the name is missing or its wrapper was disposed after its last
		/// reference went away, so a freed sound is reloaded on the next request. The last four
		/// characters are cut before loading; for example, "boom.wav" gives "boom".
		/// </summary>
		private bool precacheSound( string soundFile, bool mono )
		{
			if ( bufferCache.ContainsKey( soundFile ) == false || bufferCache[soundFile].Disposed )
			{
				SoundEffect o;

				string SoundName = soundFile.Substring( 0, soundFile.Length - 4 );
				o = BinaryContentLoader.Load<SoundEffect>( SoundName );


				if ( o == null )
				{
					return false;
				}
				else
				{
					bufferCache[soundFile] = new SoundEffectWrapper( o );
				}
			}
			return true;

		}

		private void clearCache()
		{
			throw new NotImplementedException();
		}

		private SoundEffectWrapper getSoundBuffer( string soundFile, bool mono )
		{
			lock ( bufferCache )
			{
				if ( precacheSound( soundFile, mono ) )
				{
					return bufferCache[soundFile];
				}
			}
			return null;
		}

		

		public void DebugLoopTest( int SoundID )
		{
			
		}

		/// <summary>
		/// Reuses the first null slot before appending, so IDs stay small and stable: with slots
		/// [a, null, c] the new resource gets ID 1.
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
		/// Returns -1 when the loader yields no effect; otherwise the new resource takes a
		/// reference on the cached wrapper.
		/// </summary>
		public int LoadSound( string SoundFile )
		{
			SoundEffectWrapper buffer = getSoundBuffer( SoundFile, false );
			if ( buffer == null )
			{
				return -1;
			}
			SoundResource SoundResource = new SoundResource( buffer );
			return InsertSoundResource( SoundResource );
		}

		public int LoadSound( string SoundFile, PositionUpdateableSoundSource PhysSource )
		{
			SoundEffectWrapper buffer = getSoundBuffer( SoundFile, false );
			if ( buffer == null )
			{
				return -1;
			}
			SoundResource SoundResource = new SoundResource( buffer, PhysSource );
			return InsertSoundResource( SoundResource );
		}

		public int LoadSound( string SoundFile, Vector3Class SourcePosition )
		{
			SoundEffectWrapper buffer = getSoundBuffer( SoundFile, false );
			if ( buffer == null )
			{
				return -1;
			}
			SoundResource SoundResource = new SoundResource( buffer, SourcePosition );
			return InsertSoundResource( SoundResource );
		}

		
		public void FreeSound( int SoundID )
		{
			LoadedSounds[SoundID].Dispose();
			LoadedSounds[SoundID] = null;
			OnSoundFinished( SoundID );
		}

		public void PlaySound( int SoundID, bool Looping, bool EnablePlayCheck )
		{
			if ( Mute ) return;
			LoadedSounds[SoundID].Play( Looping );
			OnSoundFinished( SoundID );
		}

		/// <summary>
		/// Any callback still pending for this ID fires first, then Del is stored. While muted
		/// nothing plays, so Animate finds the sound not playing and fires Del on its next pass.
		/// </summary>
		public void PlaySound( int SoundID, bool Looping, SoundFinishedDelegate Del )
		{
			if ( Mute )
			{
				OnSoundFinished( SoundID );
				SoundFinishedDelegates[SoundID] = Del;
				return;
			}
			LoadedSounds[SoundID].Play( Looping );
			OnSoundFinished( SoundID );

			SoundFinishedDelegates[SoundID] = Del;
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

		/// <summary>
		/// Removes the entry before invoking it, so each callback runs at most once, and a callback
		/// that registers a new one for the same ID keeps that new entry.
		/// </summary>
		private void OnSoundFinished( int SoundID )
		{
			if ( SoundFinishedDelegates.ContainsKey( SoundID ) )
			{
				SoundFinishedDelegate Del = SoundFinishedDelegates[SoundID];
				SoundFinishedDelegates.Remove( SoundID );
				Del();
			}
		}

		public void Animate( float SecondsElapsed, Vector3Class listenerPos, Vector3Class listeningFacingDir, Vector3Class listeningUpDir, Vector3Class listeningVelocity )
		{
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
			// Finished IDs are collected first because OnSoundFinished removes from the
			// dictionary, which cannot be changed while its keys are being enumerated.
			if ( SoundFinishedDelegates.Count > 0 )
			{
				List<int> finishedSounds = new List<int>();
				foreach ( int SoundID in SoundFinishedDelegates.Keys )
				{
					if ( !LoadedSounds[SoundID].IsPlaying )
					{
						finishedSounds.Add( SoundID );
					}
				}
				foreach ( int SoundID in finishedSounds )
				{
					OnSoundFinished( SoundID );
				}
			}
		}


		bool mute;
		public bool Mute
		{
			// Stops every playing sound before storing the flag; looped ones are only paused, as
			// SoundResource.Stop does for them.
			set
			{
				for ( int i = 0; i < LoadedSounds.Count; i++ )
				{
					if ( LoadedSounds[i] != null && LoadedSounds[i].IsPlaying )
					{
						LoadedSounds[i].Stop();
					}
				}
				mute = value;
			}
			get
			{
				return mute;
			}
		}


		/// <summary>
		/// Lists cache keys, including names whose effect has already been disposed.
		/// </summary>
		public string[] GetLoadedSounds()
		{
			List<string> list = new List<string>();
			foreach ( string s in bufferCache.Keys )
			{
				list.Add( s );
			}
			return list.ToArray();
		}


		public void PauseActiveSounds()
		{
			throw new NotImplementedException();
		}

		public void ResumePausedSounds()
		{
			throw new NotImplementedException();
		}

		public void StopPausedSounds()
		{
			throw new NotImplementedException();
		}
	}
}
