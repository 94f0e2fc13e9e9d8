/*
 * Holds the player's SaveData in one instance that survives scene loads; it is read from
 * progress.json in Awake and written only by SaveProgress. MarkCompleted and UnlockLevel change
 * memory only, so callers save afterwards, as LevelEndManager does.
 */
using System.IO;
using UnityEngine;

public class ProgressionManager : MonoBehaviour
{
    public static ProgressionManager I;

    [Header("Progress")]
    public SaveData save;

    void Awake()
    {
        // One instance across scenes
        if (I != null)
        {
            // Later copies destroy themselves, so the first instance and its save remain.
            Destroy(gameObject);
            return;
        }
        I = this;
        DontDestroyOnLoad(gameObject);

        // Read back the saved progress, or start fresh
        string path = SavePath();
        save = File.Exists(path) ? JsonUtility.FromJson<SaveData>(File.ReadAllText(path)) : new SaveData();
    }

    public void MarkCompleted(string levelId)
    {
        if (!save.completedLevels.Contains(levelId)) save.completedLevels.Add(levelId);
    }

    public void UnlockLevel(string levelId)
    {
        if (!save.unlockedLevels.Contains(levelId)) save.unlockedLevels.Add(levelId);
    }

    public void SaveProgress()
    {
        File.WriteAllText(SavePath(), JsonUtility.ToJson(save, true));
    }

    // "ChapterN_LevelM" -> "ChapterN_Level(M+1)"
    public string GetNextLevel(string levelId)
    {
        // For "Chapter2_Level3", the number after "_Level" parses as 3, giving "Chapter2_Level4";
        // no chapter limit is checked.
        int numberStart = levelId.LastIndexOf("_Level") + "_Level".Length;
        int levelNumber = int.Parse(levelId.Substring(numberStart));
        return levelId.Substring(0, numberStart) + (levelNumber + 1);
    }

    string SavePath()
    {
        return Path.Combine(Application.persistentDataPath, "progress.json");
    }
}
