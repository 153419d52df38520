/// <summary>
/// Separates two plane kinds: Satellite is 0 and FighterPlane is 1.
/// </summary>
public enum FighterPlaneType {
    Satellite,
    FighterPlane
}
