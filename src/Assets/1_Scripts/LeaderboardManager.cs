/*
 * Keeps a top-five score list in leaderboard.json under the persistent data path and shows it on a
 * panel. Every call reads the file afresh, so AddScore and OpenLeaderboard share no cached state,
 * and a missing file counts as an empty list.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

public class LeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake.
    /// </summary>
    public static LeaderboardManager Instance;

    [Header("Leaderboard UI")]
    public GameObject leaderboardPanel;
    public TextMeshProUGUI recordsText;

    void Awake()
    {
        Instance = this;
    }

    // Keeps the five best scores, best first
    public void AddScore(string playerName, int score, string time)
    {
        PlayerData data = LoadRecords();
        data.records.Add(new PlayerRecord(playerName, score, time));
        // Sorted by score, highest first; List.Sort is not stable, so equal scores may swap
        // places.
        data.records.Sort((a, b) => b.score.CompareTo(a.score));

        // With six records, the sixth is removed and five stay.
        if (data.records.Count > 5) data.records.RemoveRange(5, data.records.Count - 5);

        File.WriteAllText(SavePath(), JsonUtility.ToJson(data, true));
    }

    public void OpenLeaderboard()
    {
        if (leaderboardPanel) leaderboardPanel.SetActive(true);

        string lines = "";
        foreach (PlayerRecord record in LoadRecords().records)
        {
            // One line per record: name, score and time, separated by two spaces.
            lines += record.name + "  " + record.score + "  " + record.time + "\n";
        }
        if (recordsText) recordsText.text = lines;
    }

    PlayerData LoadRecords()
    {
        string path = SavePath();
        return File.Exists(path) ? JsonUtility.FromJson<PlayerData>(File.ReadAllText(path)) : new PlayerData();
    }

    string SavePath()
    {
        return Application.persistentDataPath + "/leaderboard.json";
    }
}

[System.Serializable]
public class PlayerData
{
    public List<PlayerRecord> records = new List<PlayerRecord>();
}

[System.Serializable]
public class PlayerRecord
{
    public string name;
    public int score;   // Coins
    public string time; // Chapter time, e.g. "123s"

    public PlayerRecord(string name, int score, string time)
    {
        this.name = name;
        this.score = score;
        this.time = time;
    }
}
