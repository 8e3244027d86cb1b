namespace MadSoundDefinitions
{
	//the physical instance that is the source of a sound (LoadSound( SoundFile, PhysSource ))
	public interface PositionUpdateableSoundSource
	{
	}
}
