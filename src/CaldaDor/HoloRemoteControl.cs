namespace CaldaDor
{
	// What a tour viewer offers to be steered from outside (Holobuilder implements it).
	public interface HoloRemoteControl
	{
	}
}
