/*
 * Plays the word-battle levels of Chapter 1 through the GameTest helpers, typing, clicking and
 * waiting as a player would and reading back the printed screen. Most tests first swap in a small
 * word list with UseWords, which reloads the level through the debug menu, so the words the grid
 * can spell are known. Time moves only on "wait" lines, so the enemy's strike, the timer and the
 * hints are reached with WaitFor and WaitForTurn, which step one second at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
    [Fact]
    public void StartingALevelShowsItsEnemyGridHintsAndTimer()
    {
        // Level 2 is not a chapter's first level, so no story waits and the grid is dealt at once.
        Start("Chapter1_Level2");

        Assert.Equal("Tiyanak", Shown("EnemyName"));
        Assert.Equal("Fire Breath", Shown("EnemyAbility"));
        Assert.Equal("Tiyanak guards the path of Chapter 1.", Shown("EnemyDescription"));
        Assert.Equal("<Tiyanak icon>", Shown("EnemyIcon"));
        Assert.Equal("100/100", Shown("PlayerHPText"));
        Assert.Equal("100/100", Shown("EnemyHPText"));
        // Sixteen letter tiles, and at least one word of words.txt that they can spell.
        Assert.Equal(16, Letters("Grid").Count);
        Assert.NotNull(SpellableWord());
        Assert.Equal("music=DRUM", Shown("Hint1"));
        Assert.Equal("Level 2 Start!", Shown("Status"));
        Assert.Equal(GameMode.WordBattle, Manager.currentGameMode);
        // The timer text begins with its whole seconds, so three seconds of play must lower that
        // leading number.
        string timer = Shown("TimerText");
        Do("wait 3");
        Assert.True(int.Parse(Shown("TimerText").Split(' ')[0]) < int.Parse(timer.Split(' ')[0]));
    }

    [Fact]
    public void AMapNodeThatTheSceneLacksLogsAnErrorAndStartsNothing()
    {
        // The chapter scene has no such level, so only the error log shows anything and no enemy
        // or grid appears.
        Start("Chapter2_Level7");

        Assert.Contains("Level 'Chapter2_Level7' not found", log.ToString());
        Assert.Null(Shown("EnemyName"));
        Assert.Null(Shown("Grid"));
    }

    [Fact]
    public void TheStoryWaitsForEnterAtAChaptersFirstLevelOnly()
    {
        // At a chapter's first level the story covers the screen, and no grid is dealt until
        // Enter.
        Start("Chapter1_Level1");
        Assert.NotNull(Shown("StoryText"));
        Assert.Null(Shown("Grid"));

        Do("enter");
        Assert.Null(Shown("StoryText"));
        Assert.Equal("Sigbin", Shown("EnemyName"));
        Assert.Equal(16, Letters("Grid").Count);

        // Level 3 of the same chapter goes straight to the grid with no story.
        Start("Chapter1_Level3");
        Assert.Null(Shown("StoryText"));
        Assert.Equal(16, Letters("Grid").Count);
    }

    [Fact]
    public void SpellingMovesTilesToTheSlotAndChecksTheWord()
    {
        Start("Chapter1_Level2");
        UseWords(2, "DRUM DRUMS CAT");

        // DRUM is in the list, so typing it moves four of the 16 tiles into the slot, turns them
        // yellow and underlines its hint in red.
        Do("type drum");
        Assert.Equal(new[] { 'D', 'R', 'U', 'M' }, Letters("SpellSlot"));
        Assert.Equal(12, Letters("Grid").Count);
        Assert.Equal("ATTACK! (35 DMG)", Shown("AttackText"));
        Assert.Equal("<color=#FF0000><u>music=DRUM</u></color>", Shown("Hint1"));
        Assert.All(Manager.spellSlotContainer.GetComponentsInChildren<TileController>(), t => Assert.Equal(Color.yellow, t.backgroundImage.color));

        // DRU is not in the list, so the attack button can't be clicked and neither the button nor
        // Enter deals damage.
        Do("backspace");
        Assert.Equal(new[] { 'D', 'R', 'U' }, Letters("SpellSlot"));
        Assert.Equal("Invalid Word", Shown("AttackText"));
        Assert.Contains("[Attack] (can't click)", screen);

        Do("click Attack");
        Do("enter");
        Assert.Equal("100/100", Shown("EnemyHPText"));

        // Backspacing every letter sends the tiles back, leaving the slot empty and the grid at 16
        // again.
        Do("backspace");
        Do("backspace");
        Do("backspace");
        Assert.Null(Shown("SpellSlot"));
        Assert.Equal(16, Letters("Grid").Count);
        Assert.Contains("[Attack] (can't click)", screen);
    }

    [Fact]
    public void AnAttackHitsTheEnemyRefillsTheGridAndTheEnemyStrikesBack()
    {
        Start("Chapter1_Level2");
        UseWords(2, "CAT ACT CATS ACTS");

        // CAT takes 25 of the enemy's 100 HP, and the grid refills to 16 once the word has left
        // it.
        Do("type cat");
        Do("enter");
        WaitFor(() => Shown("Status") == "Player used CAT!");
        Assert.Equal("75/100", Shown("EnemyHPText"));
        Assert.Equal(16, Letters("Grid").Count);
        Assert.NotNull(SpellableWord());

        // The enemy's answer lands between 5 and 15 damage in this level.
        WaitFor(() => PlayerHP < 100);
        Assert.InRange(PlayerHP, 85, 95);
        WaitForTurn();

        // A word already played in this level is refused.
        Do("type cat");
        Assert.Equal("Already Used!", Shown("AttackText"));
        Assert.Contains("[Attack] (can't click)", screen);
    }

    [Fact]
    public void DamageIsTheLetterScoresTimesDamagePerLetterAndManoboMightBoostsOnlyTheNextAttack()
    {
        // Two saved Banwas uses cover both boosts below.
        Prefs(("Banwas", 2));
        Start("Chapter1_Level2");
        UseWords(2, "QUIZ QUIZZY");
        Do("type quiz");
        Assert.Equal("ATTACK! (110 DMG)", Shown("AttackText"));

        UseWords(2, "AÑO AÑOS");
        Do("type año");
        Assert.Equal("ATTACK! (15 DMG)", Shown("AttackText")); // a letter without a score counts 1

        UseWords(2, "CAT CATS");
        Do("click Banwas");
        Assert.Equal("Manobo Might Active! Next attack boosted!", Shown("Status"));
        Do("type cat");
        Assert.Equal("ATTACK! (32 DMG)", Shown("AttackText")); // +30% for three letters
        Do("enter");
        WaitFor(() => EnemyHP < 100);
        // CAT's 25 raised by 30% is 32.5, and the enemy loses 32, ending on 68.
        Assert.Equal(68, EnemyHP);
        WaitForTurn();
        // The boost is spent after one attack, so CATS shows its plain damage.
        Do("type cats");
        Assert.Equal("ATTACK! (30 DMG)", Shown("AttackText"));

        UseWords(2, "PLANETS PLANET");
        Do("click Banwas");
        Do("type planets");
        Assert.Equal("ATTACK! (72 DMG)", Shown("AttackText")); // capped at +60%
    }

    [Fact]
    public void TheTimerWarnsAtThirtyAndTenSecondsAndAtZeroTheEnemyStrikes()
    {
        Start("Chapter1_Level2");
        // Two letters sit in the slot, so the timeout can be seen to send them back to the grid.
        Do("type " + SpellableWord().Substring(0, 2));
        Assert.Equal(2, Letters("SpellSlot").Count);

        // The timer turns yellow, then red, each with its own warning clip, and then Time's Up
        // comes.
        WaitFor(() => Shown("TimerText").EndsWith("(yellow)"), 35);
        Assert.Equal("warning30", Manager.warningSource.clip.name);
        Assert.Contains("Warning plays warning30", screen);
        WaitFor(() => Shown("TimerText").EndsWith("(red)"), 25);
        Assert.Contains("Warning plays warning10", screen);

        WaitFor(() => Shown("Status") == "Time's Up!", 12);
        Assert.Null(Shown("SpellSlot"));
        Assert.Equal(16, Letters("Grid").Count);
        WaitFor(() => PlayerHP < 100);
    }

    [Fact]
    public void HintsLightTheLettersOfAGridWordOneByOne()
    {
        Start("Chapter1_Level2");
        UseWords(2, "CAT CATS");

        // Steps half a second at a time for up to 25 seconds, where a grid token ending in * is a
        // lit tile, recording a lit letter only when it differs from the last one recorded, until
        // two are seen.
        var glowing = new List<char>();
        for (int i = 0; i < 50 && glowing.Count < 2; i++)
        {
            Do("wait 0.5");
            char lit = Shown("Grid").Split(' ').Where(t => t.EndsWith("*")).Select(t => t[0]).FirstOrDefault();
            if (lit != default && (glowing.Count == 0 || glowing.Last() != lit)) glowing.Add(lit);
        }
        // With only CAT and CATS listed, the hint lights C and then A, the words' first letters in
        // order.
        Assert.Equal(new[] { 'C', 'A' }, glowing);
        Assert.Equal("hint", Manager.hintAudioSource.lastOneShot.name);
    }

    [Fact]
    public void ScrambleDealsANewGridAndTheEnemyStrikes()
    {
        Start("Chapter1_Level2");
        UseWords(2, "CAT CATS");
        // The tiles from before the scramble are kept, so the check can show that the new grid is
        // made of new tile objects.
        var before = Manager.gridContainer.GetComponentsInChildren<TileController>();

        Do("click Scramble");
        Assert.Equal(16, Letters("Grid").Count);
        Assert.DoesNotContain(Manager.gridContainer.GetComponentsInChildren<TileController>(), before.Contains);
        WaitFor(() => PlayerHP < 100);
        WaitForTurn();

        // Scramble must still hand the turn back when the enemy has no animator.
        Manager.levels[1].enemyAnimator = null; // a stage whose enemy has no animator
        Do("click Scramble");
        WaitForTurn();
    }
}
