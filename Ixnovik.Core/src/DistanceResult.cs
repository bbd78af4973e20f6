namespace Ixnovik.Core
{
	/// <summary>
	/// How a position stands to a place: within the near distance, beyond it, or not known.
	/// </summary>
	public enum DistanceResult
	{
		Near,
		Far,
		Uncertain
	}
}
