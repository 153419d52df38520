/// <summary>
/// Selects among three walk variants, valued Walk 0, Walk_HandScanner 1, Walk_MetalDetector 2.
/// </summary>
public enum SpacemanAnimatorWalkStates
{
	Walk,
	Walk_HandScanner,
	Walk_MetalDetector
}
