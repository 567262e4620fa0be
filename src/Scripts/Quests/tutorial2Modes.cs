// The PlayerPrefs "tutorial2Mode" values (Quests.cs): 0 off, 1 a player struggling with the tutorial
// is led straight to the first episode.
public enum tutorial2Modes {tut_onProgress = 1};
