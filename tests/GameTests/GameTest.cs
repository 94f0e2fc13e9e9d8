using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the example's chapter scene in a fresh world with its own persistent data folder
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// A Guid gives each test its own data folder, and Dispose deletes it.
    /// </summary>
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "wordbattle-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter log = new StringWriter();
    readonly TextWriter standardError = Console.Error;
    protected Player player;
    protected string screen;

    protected GameTest()
    {
        // Tests change process-wide state (environment, Console.Error, time scale), which is why
        // parallel runs are disabled.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        Engine.Reset();
        // Errors the game logs land in log so that tests can assert on them; Dispose restores the
        // real stream.
        Console.SetError(log);
    }

    public void Dispose()
    {
        Console.SetError(standardError);
        Engine.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    protected static GameManager Manager => UnityEngine.Object.FindFirstObjectByType<GameManager>();

    // Saved prefs, as the shop and the name menu leave them
    protected static void Prefs(params (string key, int value)[] ints)
    {
        foreach (var (key, value) in ints) PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }

    protected void Start(string mapNodeId)
    {
        player = Player.Start(mapNodeId);
        screen = player.Screen();
    }

    protected string Do(string line) => screen = player.Do(line);

    // The text that the screen shows for an object, or null when it shows none
    protected string Shown(string name)
    {
        // This matches a whole line of the form "name: text" or "name = text", and escaping lets
        // names like "PoisonVFX(Clone)" match literally.
        Match m = Regex.Match(screen, "^" + Regex.Escape(name) + @"(?:: | = )(.*)$", RegexOptions.Multiline);
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>
    /// Only the first character of each tile token is kept, which drops markers like '*'; a row
    /// that isn't shown yields an empty list.
    /// </summary>
    protected List<char> Letters(string row) => (Shown(row) ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => s[0]).ToList();

    protected int PlayerHP => int.Parse(Shown("PlayerHPText").Split('/')[0]);
    protected int EnemyHP => int.Parse(Shown("EnemyHPText").Split('/')[0]);

    // A word of the level's list that the grid's letters can spell
    protected string SpellableWord()
    {
        List<char> grid = Letters("Grid");
        // A word qualifies only if no letter in it is needed more times than the grid holds it;
        // the result is null when none fits.
        return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "words.txt")).Select(w => w.Trim().ToUpper())
            .FirstOrDefault(w => w.Length > 0 && w.GroupBy(c => c).All(g => grid.Count(c => c == g.Key) >= g.Count()));
    }

    // The level designer's word list for a level, taken up by reloading it from the debug menu
    protected void UseWords(int level, string words)
    {
        // Levels are numbered from 1, so level 2 is entry 1.
        Manager.levelDetails[level - 1].dictionaryFile = new TextAsset(words.Replace(' ', '\n'));
        Do("click Go to Level " + level);
    }

    protected void WaitFor(Func<bool> done, int seconds = 30)
    {
        // Waiting runs one second at a time until done or the limit is reached, and the final
        // assertion shows the screen on failure.
        for (int i = 0; i < seconds && !done(); i++) Do("wait 1");
        Assert.True(done(), "waited " + seconds + " s; screen:\n" + screen);
    }

    // The player's turn has come again once the timer runs, and an enemy's poison has had its second
    protected void WaitForTurn()
    {
        string before;
        int seconds = 0;
        do
        {
            before = Shown("TimerText");
            Do("wait 1");
            // The timer must change within 29 seconds.
            Assert.True(++seconds < 30, "the timer never ran again; screen:\n" + screen);
        }
        while (Shown("TimerText") == before);
        Do("wait 1");
    }

    protected string SavedProgress => File.ReadAllText(Path.Combine(dataPath, "progress.json"));
}
