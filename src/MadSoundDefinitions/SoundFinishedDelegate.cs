namespace MadSoundDefinitions
{
	//called by the sound player when a sound started with PlaySound( SoundID, Looping, Del ) has finished
	public delegate void SoundFinishedDelegate();
}
