/*
 * Drives one XACT cue by name from a SoundBank, using the name with "_looped" appended when
 * looping. Animate keeps a loop going by starting a new cue whenever IsPlayingLooping is set and
 * the current cue is missing or not playing. Otherwise it disposes paused or stopped cues, unless
 * Internal_Pause marked the resource as paused. The Internal_* methods let the player pause,
 * resume and stop everything together without losing which sounds were looping.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Base3DWrappers;
using MadSoundDefinitions;
using Utilities;

namespace VelvoDor.XACT
{
	public class SoundResource
	{
		SoundBank SoundBank;
		string SoundName;
		string SoundName_Looped;
		public Cue CurrentCue;

		public PositionUpdateableSoundSource PhysSource;

		bool IsPlayingLooping;
		bool Looping;

		bool mute;

		/// <summary>
		/// Counts resources found playing during Animate; the XACT player zeroes it before each
		/// pass, so afterwards it holds that frame's total.
		/// </summary>
		public static int PlayingSounds = 0;

		public void testo(bool looping)
		{
		}

		bool EnablePlayCheck = true;
		public SoundResource( SoundBank SoundBank, string SoundName )
		{
			this.SoundName = SoundName;
			this.SoundName_Looped = SoundName + "_looped";
			this.SoundBank = SoundBank;

			testo( false );
		}

		public SoundResource( SoundBank SoundBank, string SoundName, PositionUpdateableSoundSource PhysSource )
		{
			this.SoundName = SoundName;
			this.SoundName_Looped = SoundName + "_looped";
			this.SoundBank = SoundBank;
			this.PhysSource = PhysSource;

			testo( false );
		}

		public SoundResource( SoundBank SoundBank, string SoundName, Vector3Class Position )
		{
			this.SoundName = SoundName;
			this.SoundName_Looped = SoundName + "_looped";
			this.SoundBank = SoundBank;

			testo( false );
		}

		public void Dispose()
		{
			if ( CurrentCue != null )
			{
				CurrentCue.Dispose();
				CurrentCue = null;
			}
		}

		public void Animate()
		{
			// IsPlayingLooping stays set between cues, so IsPlaying reports a looping sound as
			// playing even while Animate is replacing its cue.
			if ( IsPlayingLooping && ( ( CurrentCue == null ) || ( ( CurrentCue.IsPlaying == false ) ) ) )
			{
				Play( true, true );
			}
			else if ( !internal_IsPaused )
			{
				if ( CurrentCue != null && ( CurrentCue.IsPaused || CurrentCue.IsStopped ) )
				{
					CurrentCue.Dispose();
					CurrentCue = null;
				}
			}

			if ( IsPlaying )
			{
				PlayingSounds++;
			}
		}

		private Cue GetCue( bool Looping )
		{
			if ( Looping )
			{
				return SoundBank.GetCue( SoundName_Looped );
			}
			else
			{
				return SoundBank.GetCue( SoundName );
			}
		}

		/// <summary>
		/// A non-looping call discards a playing or stopped cue and plays a fresh one, so repeated
		/// calls restart the sound. A looping call resumes a paused cue, leaves a playing one
		/// alone, and replaces a stopped one.
		/// </summary>
		public void Play( bool Looping, bool EnablePlayCheck )
		{
			if ( mute )
			{
				testo( Looping );
				return;
			}

			EnablePlayCheck = true;
			this.EnablePlayCheck = EnablePlayCheck;

			try
			{
				IsPlayingLooping = Looping;

				this.Looping = Looping;
				if ( Looping == false )
				{
					if ( CurrentCue != null && ( CurrentCue.IsPlaying || CurrentCue.IsStopped ) )
					{
						CurrentCue.Dispose();
						CurrentCue = null;
					}

					if ( CurrentCue == null )
					{
						CurrentCue = GetCue( Looping );
					}
					CurrentCue.Play();
				}
				else
				{
					if ( CurrentCue == null )
					{
						CurrentCue = GetCue( Looping );
					}

					if ( CurrentCue.IsPaused )
					{
						CurrentCue.Resume();
					}
					else
					{
						if ( CurrentCue.IsPlaying )
						{
							return;
						}
						if ( CurrentCue.IsStopped )
						{
							CurrentCue.Dispose();
							CurrentCue = GetCue( Looping );
						}
						
						CurrentCue.Play();
					}
				}
			}
			catch ( Exception ex )
			{
				throw ex;
			}
		}

		public void Reset()
		{
			IsPlayingLooping = false;
			if ( CurrentCue == null )
			{
				return;
			}
			if ( CurrentCue.IsPlaying )
			{
				CurrentCue.Stop( AudioStopOptions.Immediate );
			}
			CurrentCue.Dispose();
			CurrentCue = null;
		}

		public bool IsPlaying
		{
			get
			{
				return IsPlayingLooping || ( CurrentCue != null && CurrentCue.IsPlaying );
			}
		}

		public int Volume
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Clearing IsPlayingLooping stops Animate from restarting the loop; the next Animate then
		/// disposes the paused looped cue unless an internal pause is in effect.
		/// </summary>
		public void Stop()
		{
			IsPlayingLooping = false;
			
			if ( CurrentCue == null )
			{
				return;
			}
			if ( Looping == false )
			{
				if ( CurrentCue.IsPlaying || CurrentCue.IsPaused )
				{
					CurrentCue.Stop( AudioStopOptions.Immediate );
				}
				CurrentCue.Dispose();
				CurrentCue = null;
			}
			else
			{
				if ( CurrentCue.IsPlaying && !CurrentCue.IsPaused )
				{
					CurrentCue.Pause();
				}
			}
		}

		bool internal_IsPaused;
		/// <summary>
		/// Clears IsPlayingLooping so Animate does not restart the paused cue, and sets the flag
		/// that makes Animate keep it.
		/// </summary>
		public void Internal_Pause()
		{
			if ( !IsPlaying || CurrentCue.IsPaused || CurrentCue.IsStopped )
				return;

			this.internal_IsPaused = true;
			IsPlayingLooping = false;
			CurrentCue.Pause();
		}

		/// <summary>
		/// Restores IsPlayingLooping from the last Play so Animate goes back to keeping the loop
		/// alive.
		/// </summary>
		public void Internal_UnPause()
		{
			this.internal_IsPaused = false;
			if ( CurrentCue != null && CurrentCue.IsPaused )
			{
				IsPlayingLooping = this.Looping;
				CurrentCue.Resume();
			}
		}

		public bool Internal_IsPaused
		{
			get
			{
				return internal_IsPaused;
			}
		}

		public void Internal_Stop()
		{
			internal_IsPaused = false;
			this.Stop();
		}
	}
}
