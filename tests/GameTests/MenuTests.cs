using System;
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
        Prefs(("Manobo", 1), ("Frostbite", 0));
        Start("Chapter1_Level2");
        Assert.Contains("[Manobo] (can't click)", screen);
        Assert.Equal(0.35f, Alpha(Manager.btnManobo));
        Assert.Equal(0.35f, Alpha(Manager.btnFrostbite));

        Do("hover Manobo");
        Assert.StartsWith("Banwa’s Blessing :", Shown("Description"));
        Do("hover");
        Assert.Null(Shown("Description"));

        Do("click Scramble");
        Assert.Contains("[Manobo] (can't click)", screen); // busy while the enemy strikes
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
        Manager.levels[1].enemyMinDamage = Manager.levels[1].enemyMaxDamage = 10;

        Do("click Frostbite");
        Do("click Lumad");
        Assert.Equal(0, PlayerPrefs.GetInt("Frostbite"));
        Do("type cat");
        Do("enter");
        WaitFor(() => EnemyHP == 65); // 25 from the word, then 10 of poison after the enemy's turn
        Assert.Equal(95, PlayerHP);
        WaitForTurn();

        Do("click Scramble");
        WaitFor(() => PlayerHP < 95);
        Assert.Equal(85, PlayerHP);
        Assert.Equal(65, EnemyHP);
    }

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
        WaitFor(() => PlayerHP < hp);
        Assert.Equal(hp - 15, PlayerHP);
    }

    [Fact]
    public void DiwatasBindCuresAnInfectionAndOtherwiseHasNothingToCure()
    {
        Prefs(("Diwata", 2));
        Start("Chapter1_Level3");
        UseWords(3, "CAT ACT CATS ACTS");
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
}
