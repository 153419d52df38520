/*
 * Two decal placement modes: Fixed is 0 and Random is 1.
 */
namespace VeldaLin.Decals
{
	public enum Placement
	{
		Fixed,
		Random
	}
}
