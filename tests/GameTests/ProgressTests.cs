/*
 * Plays levels to their end and checks what they leave behind: coins, scores, progress.json and
 * the scene left for. Saved reads progress.json, and KillTheEnemyInOneHit plays QUIZ, whose 110
 * damage beats 100 HP. The question levels of Chapters 4 and 5 are answered through Asked and
 * Answer, which find the shown question among the manager's chapterQuestions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProgressTests : GameTest
{
    SaveData Saved => JsonUtility.FromJson<SaveData>(SavedProgress);

    void KillTheEnemyInOneHit(int level)
    {
        UseWords(level, "QUIZ QUIZZY");
        Do("type quiz");
        Do("enter");
    }

    [Fact]
    public void WinningALevelPaysCoinsSavesTheScoreAndWalksOnToTheNextLevel()
    {
        Start("Chapter1_Level2");
        KillTheEnemyInOneHit(2);

        // A win pays 100 coins, hides the enemy, and writes the coins to PlayerPrefs.json and the
        // score to leaderboard.json.
        WaitFor(() => Shown("Coins") == "100");
        Assert.False(Manager.levels[1].enemyTransform.gameObject.activeSelf);
        Assert.Contains("\"Coin\": 100", File.ReadAllText(Path.Combine(dataPath, "PlayerPrefs.json")));
        Assert.Contains("\"score\": 100", File.ReadAllText(Path.Combine(dataPath, "leaderboard.json")));

        // The player then walks on to level 3's enemy at x 60, and progress saves the new node,
        // unlocks it and marks level 2 completed.
        WaitFor(() => Shown("EnemyName") == "Busaw");
        Assert.Equal("100/100", Shown("EnemyHPText"));
        Assert.Equal(60f, Manager.playerTransform.position.x);
        Assert.Equal("Chapter1_Level3", Saved.currentMapNodeId);
        Assert.Contains("Chapter1_Level3", Saved.unlockedLevels);
        Assert.Contains("Chapter1_Level2", Saved.completedLevels);

        Start(null); // the saved map node
        Assert.Equal("Busaw", Shown("EnemyName"));
        Assert.Equal("100", Shown("Coins"));
    }

    [Theory]
    [InlineData(1, "Chapter2_Level1")]
    [InlineData(2, "Chapter3_Level1")]
    [InlineData(3, "Chapter4_Level1")]
    public void WinningAChaptersLastLevelUnlocksTheNextChapterAndReturnsToTheMap(int chapter, string unlocked)
    {
        // Level 3 is each chapter's last, so winning it shows the chapter completed with the
        // leaderboard and unlocks the next chapter's first level.
        Start($"Chapter{chapter}_Level3");
        KillTheEnemyInOneHit(3);

        WaitFor(() => Shown("VictoryTitle") == "Chapter Completed!");
        Assert.StartsWith("Adventurer  100  ", Shown("Records"));
        Assert.Contains(unlocked, Saved.unlockedLevels);

        // Enter then leaves for the map, with the level marked completed.
        Do("enter");
        Assert.True(player.Over);
        Assert.StartsWith("Left for MapScene", screen);
        Assert.Contains($"Chapter{chapter}_Level3", Saved.completedLevels);
    }

    [Fact]
    public void LosingShowsDefeatStopsTimeAndEnterRetriesTheLevel()
    {
        Start("Chapter1_Level2");
        // A 100-damage hit kills the player in one strike.
        Manager.levels[1].enemyMinDamage = Manager.levels[1].enemyMaxDamage = 100;

        Do("click Scramble");
        WaitFor(() => Shown("Status") == "DEFEAT! Try again.");
        WaitFor(() => Shown("DefeatText") != null);
        // Defeat stops time, so the timer holds, and Enter retries with the enemy at full HP and
        // time running again.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("100/100", Shown("PlayerHPText"));
        string timer = Shown("TimerText");
        Do("wait 2");
        Assert.Equal(timer, Shown("TimerText"));

        Do("enter");
        Assert.Null(Shown("DefeatText"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("100/100", Shown("EnemyHPText"));
        Do("wait 2");
        Assert.NotEqual(timer, Shown("TimerText"));
    }

    /// <summary>
    /// Null until both the question and its explanation have typed out in full, since only then do
    /// they match a stored question.
    /// </summary>
    QuestionData Asked => Manager.chapterQuestions.FirstOrDefault(q => q.question == Shown("Question") && q.explanation == Shown("Explanation"));

    // Waits for the question to type out, answers it and waits for the answer to be laid out
    QuestionData Answer()
    {
        WaitFor(() => Asked != null);
        QuestionData q = Asked;
        Do("wait 0.5"); // the timer starts once the explanation has typed out
        Do("type " + q.answer);
        Assert.StartsWith("ATTACK! (", Shown("AttackText"));
        Do("enter");
        // Answering lays out the answer's letters, spaced, in a row named after the answer.
        WaitFor(() => Shown("AnswerRow_" + q.answer) == string.Join(" ", q.answer.ToCharArray()));
        return q;
    }

    [Fact]
    public void QuestionLevelsAskTheirQuestionsLastOneLastThenShowTheArtifact()
    {
        Start("Chapter4_Level3");
        Assert.Equal(GameMode.QuestionAnswer, Manager.currentGameMode);
        WaitFor(() => Asked != null);
        QuestionData first = Asked;
        Do("wait 0.5");
        List<char> grid = Letters("Grid");
        Assert.All(first.answer, c => Assert.Contains(c, grid));

        Do("type " + first.answer[0]); // a wrong answer attacks nothing, and the first tile closes the panel
        Assert.Equal("Invalid Word", Shown("AttackText"));
        // Enter with that one letter closes the question panel without harming the 200 HP enemy,
        // and backspace brings the question back.
        Do("enter");
        Assert.Null(Shown("Question"));
        Assert.Equal("200/200", Shown("EnemyHPText"));
        Do("backspace");
        Assert.Equal(first.question, Shown("Question"));

        // Three answers cover the last three stored questions, indices 6 to 8, with index 8 asked
        // last.
        var asked = new List<QuestionData> { Answer(), Answer(), Answer() };
        Assert.Equal(Manager.chapterQuestions.Skip(6), asked.OrderBy(q => Array.IndexOf(Manager.chapterQuestions, q)));
        Assert.Same(Manager.chapterQuestions[8], asked[2]);
        Assert.All(Manager.answerTileContainer.GetComponentsInChildren<TileController>(), t => Assert.Equal(Color.green, t.backgroundImage.color));

        // The artifact shows before any coins are paid; closing it leads to the victory, 100 coins
        // and Chapter 5 unlocked.
        WaitFor(() => Shown("ArtifactName") == "Carved Shield");
        Assert.Equal("<Carved Shield picture>", Shown("ArtifactImage"));
        Do("wait 1");
        Assert.Equal("0", Shown("Coins"));
        Do("enter");
        Assert.Null(Shown("ArtifactName"));
        WaitFor(() => Shown("VictoryTitle") == "Chapter Completed!");
        Assert.Equal("100", Shown("Coins"));
        Assert.Contains("Chapter5_Level1", Saved.unlockedLevels);
    }

    [Fact]
    public void WinningTheLastLevelPlaysTheEndingThenTheCertificateThenTheMap()
    {
        // The saved player name is printed on the certificate.
        PlayerPrefs.SetString("CurrentPlayerName", "Datu");
        PlayerPrefs.Save();
        Start("Chapter5_Level3");
        Answer();
        Answer();
        Answer();
        WaitFor(() => Shown("ArtifactName") != null);
        Do("wait 1");
        Do("click ArtifactOkay");
        WaitFor(() => Shown("VictoryTitle") == "Chapter Completed!");

        Do("enter");
        // Enter after the victory plays the ending story, and PressEnter then shows the
        // certificate with the name and today's date.
        WaitFor(() => screen.Contains("StoryAudio plays endingStory"));
        Assert.NotNull(Shown("EndingStoryText"));
        WaitFor(() => screen.Contains("[PressEnter]"));
        Do("click PressEnter");
        Assert.Equal("Datu", Shown("CertificateName"));
        Assert.Equal(DateTime.Now.ToString("MMMM dd, yyyy"), Shown("CertificateDate"));

        // The certificate is written to the current folder, so the current folder is set to the
        // data folder and put back in finally for the tests that follow.
        string folder = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(dataPath);
        try
        {
            Do("type p");
            Assert.Equal("Certificate Saved to Game Folder!", Shown("Status"));
            Assert.Single(Directory.GetFiles(dataPath, "Certificate_*.png"));
        }
        finally
        {
            Directory.SetCurrentDirectory(folder);
        }

        // Enter leaves for the map and sets the game-complete scroll pref.
        Do("enter");
        Assert.StartsWith("Left for MapScene", screen);
        Assert.Equal(1, PlayerPrefs.GetInt("ShowGameCompleteScroll"));
        Assert.Contains("Chapter5_Level3", Saved.completedLevels);
    }
}
