namespace Org.Melrotor.MisaTo.NortaRio.Configuration
{
	/// <summary>
	/// Levels at which a setting can be restricted. Values are spaced in steps of ten, rising from
	/// NONE to HIDDEN.
	/// </summary>
	public enum RestrictionType
	{
		NONE = 0,
		DEFAULT = 10,
		LOCK = 20,
		HIDDEN = 30
	}
}
