/*
 * A new game starts at Chapter1_Level1, the only unlocked node, with nothing completed.
 */
using System.Collections.Generic;

[System.Serializable]
public class SaveData
{
    public string currentMapNodeId = "Chapter1_Level1"; // The map node being played
    public List<string> unlockedLevels = new List<string> { "Chapter1_Level1" };
    public List<string> completedLevels = new List<string>();
}
