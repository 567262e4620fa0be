/// <summary>
/// Four arrow directions; as integers, up is 0 and right is 3.
/// </summary>
public enum arrowDirection {up, down, left, right};
