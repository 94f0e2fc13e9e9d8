/*
 * Builds GameObjects by hand for scripts outside the chapter scene, sets their fields the way a
 * scene would, and steps the engine with Engine.RunFrame and Engine.PressKey. The last test
 * instead starts the chapter scene and calls GameManager hooks directly, then reads the printed
 * screen.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Scripts of other scenes, created on GameObjects and called as Unity and their scenes would
public class HostedTests : GameTest
{
    /// <summary>
    /// At 1000 samples a second, 60000 samples make a 60-second clip, long enough to still be
    /// playing when it is checked.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 60000, 1, 1000, false);

    static ButtonSoundManager MakeSoundManager()
    {
        var go = new GameObject("ButtonSoundManager");
        // The object stays inactive while its fields are filled, because Unity holds a component's
        // Awake until its object is active, so the manager wakes with its sources and clips
        // already set.
        go.SetActive(false);
        var manager = go.AddComponent<ButtonSoundManager>();
        manager.bgmSource = go.AddComponent<AudioSource>();
        manager.sfxSource = go.AddComponent<AudioSource>();
        manager.backgroundMusic = Clip("menuMusic");
        manager.buttonClick = Clip("click");
        go.SetActive(true);
        return manager;
    }

    [Fact]
    public void MenuSoundPlaysInTheMenuScenesOnlyAndKeepsItsVolumes()
    {
        ButtonSoundManager sound = MakeSoundManager();
        // The music starts in the menu scene.
        SceneManager.LoadScene("MenuScene");
        Engine.RunFrame();
        Assert.True(sound.bgmSource.isPlaying);

        // A second manager made before the Chapter1 load is destroyed and the first one is kept;
        // Unity's == on destroyed objects is what lets these null checks see it.
        ButtonSoundManager second = MakeSoundManager();
        SceneManager.LoadScene("Chapter1");
        Engine.RunFrame();
        Assert.True(second == null);
        Assert.True(sound != null);
        // Outside the menu scenes the music stops.
        Assert.False(sound.bgmSource.isPlaying);

        sound.PlayClick();
        Assert.Equal("click", sound.sfxSource.lastOneShot.name);
        sound.SetMusicVolume(0.25f);
        sound.SetSFXVolume(0.5f);
        Assert.Equal(0.5f, sound.sfxSource.volume);

        // Volumes set before the world is reset come back on a new manager, so they are kept
        // outside the world.
        Engine.Reset();
        sound = MakeSoundManager();
        Assert.Equal(0.25f, sound.bgmSource.volume);
        Assert.Equal(0.5f, sound.GetSFXVolume());
    }

    [Fact]
    public void TabHurtsTheEnemyItsBarFollowsAndItIsRemovedAtZero()
    {
        // The enemy's bar fills to 100 on the first frame, and each Tab press takes 20 from it, so
        // five presses reach 0 and remove the enemy.
        var enemy = new GameObject("Enemy").AddComponent<Enemy>();
        var bar = new GameObject("HealthBar", typeof(Slider), typeof(HealthBar)).GetComponent<HealthBar>();
        bar.slider = bar.GetComponent<Slider>();
        enemy.healthBar = bar;
        Engine.RunFrame();
        Assert.Equal(100f, bar.slider.maxValue);
        Assert.Equal(100f, bar.slider.value);

        Engine.PressKey(KeyCode.Tab);
        Engine.RunFrame();
        Assert.Equal(80f, bar.slider.value);
        for (int i = 0; i < 4; i++)
        {
            Engine.PressKey(KeyCode.Tab);
            Engine.RunFrame();
        }
        Assert.True(enemy == null);
    }

    [Fact]
    public void EnemyControllerMovesItsBarAndPaysCoinsAtZero()
    {
        // The first frame readies the enemy; 40 damage leaves 60 of 100, which is the bar's 0.6,
        // and 60 more ends it with 10 coins and a win message in the log.
        var enemy = new GameObject("Enemy").AddComponent<EnemyController>();
        enemy.hpBar = new GameObject("HP", typeof(Slider)).GetComponent<Slider>();
        enemy.coinText = new GameObject("Coins", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        Engine.RunFrame();

        enemy.TakeDamage(40);
        Assert.Equal(0.6f, enemy.hpBar.value, 3);
        enemy.TakeDamage(60);
        Assert.Equal("10", enemy.coinText.text);
        Assert.Contains("YOU WIN LEVEL", log.ToString());
    }

    [Fact]
    public void EnemyShooterSpawnsEachProjectileAtTheFirePointFlyingAtThePlayer()
    {
        // The prefabs sit under an inactive parent so they do nothing themselves, and Instantiate
        // puts each clone at the scene root with "(Clone)" after its name.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject Projectile(string name)
        {
            var go = new GameObject(name, typeof(ProjectileBehavior));
            go.transform.SetParent(prefabs.transform);
            return go;
        }
        var shooter = new GameObject("Shooter").AddComponent<EnemyShooter>();
        shooter.fireballPrefab = Projectile("Fireball");
        shooter.powerPrefab = Projectile("Power");
        shooter.kulamPrefab = Projectile("Kulam");
        shooter.firebreathPrefab = Projectile("Firebreath");
        shooter.firePoint = new GameObject("FirePoint").transform;
        // With the fire point at (10, 2) and the player at the origin, the direction is (-10, -2),
        // so each projectile moves left and down with x five times y.
        shooter.firePoint.position = new Vector3(10f, 2f, 0f);
        shooter.player = new GameObject("Player").transform;

        foreach (var (spawn, name) in new (System.Action, string)[]
            { (shooter.SpawnFireball, "Fireball"), (shooter.SpawnPower, "Power"), (shooter.SpawnKulam, "Kulam"), (shooter.SpawnFirebreath, "Firebreath") })
        {
            spawn();
            Transform projectile = SceneManager.GetActiveScene().GetRootGameObjects().Single(g => g.name == name + "(Clone)").transform;
            Assert.Equal(new Vector3(10f, 2f, 0f), projectile.position);
            Engine.RunFrame();
            Vector3 moved = projectile.position - new Vector3(10f, 2f, 0f);
            Assert.True(moved.x < 0f && moved.y < 0f && System.Math.Abs(moved.x / moved.y - 5f) < 1e-3, name + " moved " + moved);
        }
    }

    [Fact]
    public void GameManagersOtherHooksShootReloadAndReturnToTheMenu()
    {
        // TriggerRangeAttack sets the player's RangeAttack bool, and SpawnProjectile places a
        // Miniature at (31, 0.5, 0).
        Start("Chapter1_Level2");
        GameManager manager = Manager;
        manager.TriggerRangeAttack();
        Assert.True(manager.playerAnimator.GetBool("RangeAttack"));
        manager.SpawnProjectile();
        Assert.Equal(new Vector3(31f, 0.5f, 0f), SceneManager.GetActiveScene().GetRootGameObjects().Single(g => g.name == "Miniature(Clone)").transform.position);

        // LevelComplete raises the static level index from 1 to 2, and a second later the scene
        // has reloaded, destroying this manager.
        manager.LevelComplete();
        Assert.Equal(2, GameManager.currentLevelIndex);
        Do("wait 1");
        Assert.True(manager == null);
        Assert.Equal("Tiyanak", Shown("EnemyName"));

        // BackToMenu leaves for the menu panel within a second.
        new GameObject("Cancel").AddComponent<CancelButton>().BackToMenu();
        Do("wait 1");
        Assert.StartsWith("Left for MenuPanel", screen);
    }
}
