/*
 * Controls playback of one SoundEffect for a single sound ID, owning at most one
 * SoundEffectInstance at a time. Play creates the instance lazily. Stop, Reset or Dispose release
 * it, and so does Animate once it has stopped, so a later Play starts from a fresh instance. Every
 * constructor takes one reference on the shared SoundEffectWrapper, and Dispose gives it back.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Base3DWrappers;
using MadSoundDefinitions;
using Utilities;

namespace VelvoDor.SoundEffectVersion
{
	public class SoundResource
	{
        private const float MinSoundDistance = 1;
        private const float MaxSoundDistance = 15;

		public SoundEffectWrapper SoundEffectWrapper;

		public SoundEffectInstance SoundEffectInstance;
		
		public PositionUpdateableSoundSource PhysSource; //the physical instance that is the source of this sound

		/// <summary>
		/// Shared by every constructor so each resource holds exactly one reference on the wrapper,
		/// matched by the DecrRef in Dispose.
		/// </summary>
		void Init( SoundEffectWrapper SoundEffectWrapper )
		{
			this.SoundEffectWrapper = SoundEffectWrapper;
			SoundEffectWrapper.IncrRef();
		}
		public SoundResource( SoundEffectWrapper SoundEffectWrapper )
		{
			Init( SoundEffectWrapper );
		}
		public SoundResource( SoundEffectWrapper SoundEffectWrapper, PositionUpdateableSoundSource PhysSource )
		{
			Init( SoundEffectWrapper );
			this.PhysSource = PhysSource;
		}
        public SoundResource(SoundEffectWrapper SoundEffectWrapper, Vector3Class Position)
		{
			Init( SoundEffectWrapper );
		}
		public void Dispose()
		{
			if ( SoundEffectInstance != null )
			{
				SoundEffectInstance.Dispose();
				SoundEffectInstance = null;
			}
			this.SoundEffectWrapper.DecrRef();
		}

		public void Animate()
		{
			if ( SoundEffectInstance != null && SoundEffectInstance.State == SoundState.Stopped )
			{
				SoundEffectInstance.Dispose();
				SoundEffectInstance = null;
			}
		}

		public void Reset()
		{
			if ( SoundEffectInstance == null )
				return;
			if ( SoundEffectInstance.State != SoundState.Stopped )
			{
				SoundEffectInstance.Stop( true );
			}

			SoundEffectInstance.Dispose();
			SoundEffectInstance = null;
		}

		/// <summary>
		/// Looping only takes effect when a new instance is created; while an instance exists, its
		/// earlier IsLooped setting is kept. A paused instance, as Stop leaves a looped sound, is
		/// resumed rather than restarted.
		/// </summary>
		public void Play( bool Looping )
		{
			if ( IsPlaying ) return;

			if ( SoundEffectInstance == null )
			{
				SoundEffectInstance = SoundEffectWrapper.SoundEffect.CreateInstance();
				SoundEffectInstance.IsLooped = Looping;
			}
			if ( SoundEffectInstance.State == SoundState.Paused )
			{
				SoundEffectInstance.Resume();
				return;
			}
			SoundEffectInstance.Play();
		}

		public bool IsPlaying
		{
			get
			{
				return SoundEffectInstance != null && SoundEffectInstance.State == SoundState.Playing;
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
		/// Looped sounds are only paused, so the next Play resumes them; others are stopped
		/// immediately and their instance released.
		/// </summary>
		public void Stop()
		{
			if ( SoundEffectInstance == null )
				return;
			if ( SoundEffectInstance.IsLooped )
			{
				SoundEffectInstance.Pause();
				return;
			}
			if ( SoundEffectInstance.State != SoundState.Stopped )
			{
				SoundEffectInstance.Stop( true );
			}
			SoundEffectInstance.Dispose();
			SoundEffectInstance = null;
		}

		static Vector3Class tempV = Vector3Class.Create();
	}
}
