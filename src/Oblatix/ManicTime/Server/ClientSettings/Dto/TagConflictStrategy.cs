namespace Oblatix.ManicTime.Server.ClientSettings.Dto
{
	public enum TagConflictStrategy
	{
		Ask,
		DoubleTag,
		FillBlanks,
		Overwrite
	}
}
