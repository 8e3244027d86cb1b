/*
 * Stands in for a real sound player while producing no audio: all three LoadSound overloads hand
 * back ID 0, and the play, stop, pause, resume and level preparation calls do nothing. Mute reads
 * as false and SoundIsPlaying reports false, so callers run unchanged without a sound device.
 */
using System;
using MadSoundDefinitions;
using Base3DWrappers;

namespace VexxAndSilence
{
	public class FakeSound : SoundPlayerInterface
	{
    #region SoundPlayerInterface Members

    public void Animate(float SecondsElapsed, Vector3Class listenerPos, Vector3Class listeningFacingDir, Vector3Class listeningUpDir, Vector3Class listeningVelocity)
    {
    }

    public bool Mute
    {
        get
        {
            return false;
        }
        set
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    public int LoadSound(string SoundFile)
    {
        return 0;
    }

    public int LoadSound(string SoundFile, PositionUpdateableSoundSource PhysSource)
    {
        return 0;
    }

    public int LoadSound(string SoundFile, Vector3Class SourcePosition)
    {
        return 0;
    }

    public void FreeSound(int SoundID)
    {
    }

    public void PlaySound(int SoundID, bool Looping, bool EnablePlayCheck)
    {
    }

    public void ResetSound(int SoundID)
    {
    }

    public void StopSound(int SoundID)
    {
    }

    /// <summary>
    /// Reporting false means any code waiting for a sound to end moves on at once.
    /// </summary>
    public bool SoundIsPlaying(int SoundID)
    {
        return false;
    }

    public void PlaySound(int SoundID, bool Looping, SoundFinishedDelegate Del)
    {
        // Runs the finished callback at once on the caller's thread, as if the sound ended
        // instantly, so Del must not be null.
        Del();
    }

    public string[] GetLoadedSounds()
    {
        throw new Exception("The method or operation is not implemented.");
    }

    public void PauseActiveSounds()
    {
    }

    public void ResumePausedSounds()
    {
    }

    public void StopPausedSounds()
    {
    }

    public void PrepForLevel(int LevelIndex)
    {
    }

    public void DebugLoopTest(int SoundID)
    {
    }

    #endregion
}
}
