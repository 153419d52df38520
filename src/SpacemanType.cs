/// <summary>
/// Separates two character kinds: Spaceman is 0 and Earthman is 1.
/// </summary>
public enum SpacemanType{

    Spaceman,
    Earthman
}
