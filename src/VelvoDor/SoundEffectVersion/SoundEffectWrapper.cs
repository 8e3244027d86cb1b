/*
 * Wraps a loaded SoundEffect with a reference count; the last DecrRef disposes it and nulls the
 * field, which Disposed then reports.
 */
using Microsoft.Xna.Framework.Audio;

namespace VelvoDor.SoundEffectVersion
{
	public class SoundEffectWrapper
	{
		public SoundEffectWrapper( SoundEffect SoundEffect )
		{
			this.SoundEffect = SoundEffect;
		}
		public SoundEffect SoundEffect;
		int refCount;
		

		public bool Disposed { get { return SoundEffect == null; } }

		public void IncrRef()
		{
			refCount++;
		}
		public void DecrRef()
		{
			refCount--;
			if ( refCount <= 0 )
			{
				SoundEffect.Dispose();
				SoundEffect = null;
			}
		}

	}
}
