/// <summary>
/// Where a card collection stands: open, locked or already claimed.
/// </summary>
public enum CollectionState {AVAILABLE, LOCKED, CLAIMED};
