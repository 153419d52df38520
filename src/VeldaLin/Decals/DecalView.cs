/*
 * Two decal view modes: Organizational is 0 and Atlas is 1.
 */
namespace VeldaLin.Decals
{
	public enum DecalView
	{
		Organizational,
		Atlas
	}
}
