/*
 * Holds a sector's music tracks and keeps one of them playing, picked at random whenever nothing
 * is playing. The current sound is static and shared by every sector, so one track plays at a time
 * across all of them and StopMusic from any sector stops it.
 */
namespace GameObjectCollections.Level
{
  using Base3DWrappers;
  using GameObjects;
  using System;
  using System.IO;

  public class MusicSector
  {
    private static Random Random = new Random();
    public Vector3Class InitialHitVector;
    public int PreviousSector = -1;
    public SoundWrapper[] Tracks = new SoundWrapper[0];

    public MusicSector() { }

    public MusicSector(GameInstance GameInstance, BinaryReader breader)
    {
      this.Tracks = new SoundWrapper[breader.ReadInt32()];
      for (int i = 0; i < Tracks.Length; ++i)
      {
        Tracks[i] = new SoundWrapper(breader, GameInstance);
      }
    }
    public void Write(BinaryWriter bwriter)
    {
      bwriter.Write(Tracks.Length);
      for (int i = 0; i < Tracks.Length; ++i)
      {
        Tracks[i].Write(bwriter);
      }
    }

    public void EnableSector()
    {
    }

    /// <summary>
    /// Shared by all sectors, as is the Random used to pick tracks.
    /// </summary>
    static SoundWrapper CurrentSound = null;

    public void StopMusic()
    {
      if (CurrentSound == null)
      {
        return;
      }

      CurrentSound.Stop();
      CurrentSound = null;
    }

    /// <summary>
    /// A new pick may repeat the track that just ended; with no tracks nothing starts.
    /// </summary>
    internal void AnimateSector(float SecondsElapsed)
    {
      if (CurrentSound == null || CurrentSound.IsPlaying == false)
      {
        if (Tracks.Length > 0)
        {
          CurrentSound = Tracks[Random.Next(Tracks.Length)];
          CurrentSound.Reset();
          CurrentSound.Play(false,true);
        }
      }
    }

    public void Dispose()
    {
      for (int i = 0; i < Tracks.Length; ++i)
      {
        Tracks[i].Dispose();
      }
    }
  }
}
