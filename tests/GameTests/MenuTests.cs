/*
 * Checks the battle's potions, pause, help, options, quit, leaderboard and debug menu through the
 * printed screen and the saved prefs. Potion counts are saved with Prefs before Start, and a
 * potion button's image alpha is 1 when it can be used and 0.35 when it can't. Where HP must be
 * checked exactly, the enemy's damage is pinned to one value.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    static float Alpha(Button potion) => potion.GetComponent<Image>().color.a;

    [Fact]
    public void BanwasBlessingHealsOnlyWhenHurtAndEachUseLowersTheSavedCount()
    {
        // One Manobo and one Frostbite, and no Lumad.
        Prefs(("Manobo", 1), ("Frostbite", 1));
        Start("Chapter1_Level2");
        Assert.Contains("[Manobo] (can't click)", screen); // not hurt yet
        Assert.Equal(0.35f, Alpha(Manager.btnManobo));
        Assert.Equal(0.35f, Alpha(Manager.btnLumad)); // none left
        Assert.Equal(1f, Alpha(Manager.btnFrostbite));

        // Hovering a potion shows its description, and hovering nothing clears it.
        Do("hover Manobo");
        Assert.StartsWith("Banwa’s Blessing :", Shown("Description"));
        Do("hover");
        Assert.Null(Shown("Description"));

        Do("click Scramble");
        Assert.Equal(0.35f, Alpha(Manager.btnFrostbite)); // busy while the enemy strikes
        // Once the enemy's strike has hurt the player, Manobo becomes usable; it heals to full and
        // spends the one saved use.
        WaitFor(() => PlayerHP < 100 && Alpha(Manager.btnManobo) == 1f);
        Do("click Manobo");
        Assert.Equal("100/100", Shown("PlayerHPText"));
        Assert.Equal("0", Shown("ManoboCount"));
        Assert.Equal(0, PlayerPrefs.GetInt("Manobo"));
    }

    [Fact]
    public void FrostbiteHalvesTheNextHitAndLumadsWrathPoisonsTheEnemyAfterItsTurn()
    {
        Prefs(("Frostbite", 1), ("Lumad", 1));
        Start("Chapter1_Level2");
        UseWords(2, "CAT ACT CATS ACTS");
        // A fixed 10 damage makes each hit exact.
        Manager.levels[1].enemyMinDamage = Manager.levels[1].enemyMaxDamage = 10;

        Do("click Frostbite");
        Do("click Lumad");
        Assert.Equal(0, PlayerPrefs.GetInt("Frostbite"));
        Do("type cat");
        Do("enter");
        WaitFor(() => EnemyHP == 65); // 25 from the word, then 10 of poison after the enemy's turn
        // Frostbite halved the enemy's 10 to 5.
        Assert.Equal(95, PlayerHP);
        WaitForTurn();

        Do("click Scramble");
        WaitFor(() => PlayerHP < 95);
        // The halving covered one hit only, so this hit is a full 10, and the enemy stays at 65
        // because the poison does not strike again.
        Assert.Equal(85, PlayerHP);
        Assert.Equal(65, EnemyHP);
    }

    /// <summary>
    /// The third level's enemy deals 1, so scrambles can pass up to 20 turns until the poison
    /// effect shows, and the player survives them.
    /// </summary>
    void GetInfected()
    {
        Manager.levels[2].enemyMinDamage = Manager.levels[2].enemyMaxDamage = 1;
        for (int i = 0; i < 20 && Shown("PoisonVFX(Clone)") == null; i++)
        {
            Do("click Scramble");
            WaitForTurn();
        }
        Assert.Equal("<green bubbles>", Shown("PoisonVFX(Clone)"));
    }

    [Fact]
    public void TheThirdLevelsEnemyMayInfectAndTheNextAttackCostsFifteenHP()
    {
        Start("Chapter1_Level3");
        UseWords(3, "CAT ACT CATS ACTS");
        GetInfected();
        int hp = PlayerHP;

        Do("type cat");
        Do("enter");
        // The first drop after the attack is exactly 15.
        WaitFor(() => PlayerHP < hp);
        Assert.Equal(hp - 15, PlayerHP);
    }

    [Fact]
    public void PoisonEndsWithTheLevelOnARetryOrTheNextLevel()
    {
        Start("Chapter1_Level3");
        UseWords(3, "CAT ACT CATS ACTS");
        GetInfected();
        // A 200-damage hit ends the battle; Enter retries, the infection is gone, and so an attack
        // leaves the player at 100.
        Manager.levels[2].enemyMinDamage = Manager.levels[2].enemyMaxDamage = 200;
        Do("click Scramble");
        WaitFor(() => Shown("DefeatText") != null);
        Do("enter");
        Assert.Null(Shown("PoisonVFX(Clone)"));
        Do("type cat");
        Do("enter");
        WaitFor(() => EnemyHP < 100);
        Assert.Equal(100, PlayerHP);

        // In level 2 Lumad's poison is laid and QUIZ kills the enemy, so the player walks on to
        // Busaw, and Busaw still has 100 after its turn, so no poison came along.
        Prefs(("Lumad", 1));
        Start("Chapter1_Level2");
        UseWords(2, "QUIZ QUIZZY");
        Do("click Lumad");
        Do("type quiz");
        Do("enter");
        WaitFor(() => Shown("EnemyName") == "Busaw");
        Do("click Scramble");
        WaitForTurn();
        Assert.Equal(100, EnemyHP);
    }

    [Fact]
    public void DiwatasBindCuresAnInfectionAndOtherwiseHasNothingToCure()
    {
        Prefs(("Diwata", 2));
        Start("Chapter1_Level3");
        UseWords(3, "CAT ACT CATS ACTS");
        // With no infection, Diwata still spends one of the two uses.
        Do("click Diwata");
        Assert.Equal("Nothing to cure!", Shown("Status"));
        Assert.Equal("1", Shown("DiwataCount"));

        GetInfected();
        Do("click Diwata");
        Assert.Equal("<color=#00ff00>CLEANSED! Poison removed.</color>", Shown("Status"));
        Assert.Null(Shown("PoisonVFX(Clone)"));
        Assert.Equal(0, PlayerPrefs.GetInt("Diwata"));
        int hp = PlayerHP;

        Do("type cat");
        Do("enter");
        WaitFor(() => PlayerHP < hp);
        Assert.Equal(hp - 1, PlayerHP); // only the enemy's hit
    }

    [Fact]
    public void PauseAndHelpStopTimeAndSoundOptionsSetVolumesAndQuitAsksFirst()
    {
        Start("Chapter1_Level2");
        // Space pauses: time and music stop, typed letters are ignored and the timer holds.
        Do("space");
        Assert.Contains("[Resume]", screen);
        Assert.Equal(0f, Time.timeScale);
        Assert.DoesNotContain("Music plays", screen);
        string timer = Shown("TimerText");
        Do("type cat");
        Do("wait 3");
        Assert.Equal(timer, Shown("TimerText"));
        Assert.Null(Shown("SpellSlot"));

        // The options sliders set the battle's music and SFX volumes.
        Do("click Options");
        Do("set MusicVolume 0.3");
        Do("set SFXVolume 0.6");
        Assert.Equal(0.3f, Manager.musicSource.volume);
        Assert.Equal(0.6f, Manager.sfxSource.volume);
        Do("click OptionsBack");
        Do("click Resume");
        Assert.Null(Shown("[Resume]"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains("Music plays battleMusic", screen);

        // Tab opens help, which pauses the same way until CloseHelp, and by then the timer has run
        // since the first pause.
        Do("tab");
        Assert.NotNull(Shown("HelpText"));
        Assert.Equal(0f, Time.timeScale);
        Assert.DoesNotContain("Music plays", screen);
        Do("click CloseHelp");
        Assert.Null(Shown("HelpText"));
        Assert.Contains("Music plays battleMusic", screen);
        Assert.NotEqual(timer, Shown("TimerText"));

        // Quit asks first: No returns to the pause menu, and Yes ends the player.
        Do("space");
        Do("click Quit");
        Assert.Equal("Quit the game?", Shown("QuitText"));
        Do("click QuitNo");
        Assert.Null(Shown("QuitText"));
        Assert.Contains("[Resume]", screen);
        Do("click Quit");
        Do("click QuitYes");
        Assert.True(player.Over);
        Assert.Contains("(quit)", screen);
    }

    [Fact]
    public void TheLeaderboardKeepsTheFiveBestScoresBestFirst()
    {
        Start("Chapter1_Level2");
        // Six scores plus the manager's 700 make seven, and only the top five remain, highest
        // first, both in the text and in leaderboard.json; each row is name, score and time joined
        // by two spaces.
        foreach (int score in new[] { 300, 100, 600, 200, 500, 400 }) LeaderboardManager.Instance.AddScore("P" + score, score, score / 10 + "s");
        Manager.SubmitScore(700);
        LeaderboardManager.Instance.OpenLeaderboard();

        Do("wait 1");
        Assert.StartsWith("Player  700  ", Shown("Records"));
        string[] lines = LeaderboardManager.Instance.recordsText.text.TrimEnd('\n').Split('\n');
        Assert.Equal(new[] { "Player", "P600", "P500", "P400", "P300" }, lines.Select(l => l.Split("  ")[0]));
        Assert.Equal("P600  600  60s", lines[1]);
        var saved = JsonUtility.FromJson<PlayerData>(File.ReadAllText(Path.Combine(dataPath, "leaderboard.json")));
        Assert.Equal(new[] { 700, 600, 500, 400, 300 }, saved.records.Select(r => r.score));
    }

    [Fact]
    public void TheDebugMenuJumpsToALevelAndWarnsOfOneTheSceneLacks()
    {
        Start("Chapter1_Level2");
        // Jumping to level 3 brings Busaw and moves both the player and the camera to x 60.
        Do("click Go to Level 3");
        Assert.Equal("Busaw", Shown("EnemyName"));
        Assert.Equal(60f, Manager.playerTransform.position.x);
        Assert.Equal(60f, Manager.virtualCamera.transform.position.x);

        // With the third stage removed, the jump only logs a warning, and Busaw stays.
        Manager.levels.RemoveAt(2);
        Do("click Go to Level 3");
        Assert.Contains("Level 2 does not exist yet!", log.ToString());
        Assert.Equal("Busaw", Shown("EnemyName"));
    }
}
