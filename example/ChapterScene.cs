// The Unity player's part: the chapter scenes (Chapter1 … Chapter5), built in code the way the editor's
// Inspector wires them, and registered with the engine stand-in so that a reload rebuilds them.
using System;
using System.IO;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class ChapterScene
{
    /// <summary>
    /// Fifteen names, three per chapter in chapter order; Build takes entry (chapter - 1) * 3 +
    /// level index, so Chapter 5, Level 3 takes index 14, the last one.
    /// </summary>
    static readonly string[] enemyNames =
    {
        "Sigbin", "Tiyanak", "Busaw", "Tikbalang", "Kapre", "Manananggal", "Aswang", "Bungisngis", "Amomongo",
        "Santelmo", "Berberoka", "Batibat", "Minokawa", "Bakunawa", "Sarimanok"
    };
    /// <summary>
    /// Indexed by level index only, so every chapter gives Level 1, 2 and 3 these abilities in this
    /// order.
    /// </summary>
    static readonly string[] abilities = { "Swift Strike", "Fire Breath", "Kulam Curse" };

    // The hint pairs of each level: clues, and the words of the word list that they hint at
    static readonly string[][] clues = { new[] { "pet", "night", "water" }, new[] { "music", "grain", "flame" }, new[] { "forest", "ocean", "wings" } };
    /// <summary>
    /// Paired with clues by position: in the first level "pet" hints "CAT" and "night" hints
    /// "MOON". Both tables are indexed by level index only, so all five chapters share them.
    /// </summary>
    static readonly string[][] hinted = { new[] { "CAT", "MOON", "RIVER" }, new[] { "DRUM", "RICE", "FIRE" }, new[] { "TREE", "WAVE", "BIRD" } };

    // Chapters 4 and 5: question, answer, explanation; three a level, the level's last one asked last
    static readonly string[][] questions =
    {
        new[] { "What shines in the sky by day?", "SUN", "The sun lights and warms the land." },
        new[] { "What falls from the clouds?", "RAIN", "Rain feeds the rivers and the rice fields." },
        new[] { "What do bees make?", "HONEY", "Honey is gathered from wild hives in the forest." },
        new[] { "What grows in a paddy field?", "RICE", "Rice is planted and harvested together." },
        new[] { "Which bird hoots at night?", "OWL", "The owl hunts in the dark." },
        new[] { "What do you beat to keep a rhythm?", "DRUM", "Drums lead the dances at feasts." },
        new[] { "What carries a fisher across the river?", "BOAT", "Boats are carved from a single log." },
        new[] { "What comes after the day?", "NIGHT", "Stories are told by the fire at night." },
        new[] { "What flows from the mountains to the sea?", "RIVER", "Villages grow along the river." },
        new[] { "What do hunters shoot arrows with?", "BOW", "A bow is made of bent wood and a cord." },
        new[] { "What burns in the hearth?", "FIRE", "The hearth fire is kept alive all night." },
        new[] { "What has a trunk, branches and leaves?", "TREE", "Old trees are said to be homes of spirits." },
        new[] { "Which yellow metal is precious?", "GOLD", "Gold is worn on feast days." },
        new[] { "What twinkles in the night sky?", "STAR", "Stars tell the time to plant." },
        new[] { "Where does a family live?", "HOME", "A home is built on posts above the ground." },
        new[] { "What moves the leaves?", "WIND", "The wind brings the rain." },
        new[] { "What does a seed grow into?", "PLANT", "Every plant starts as a seed." },
        new[] { "What still water fills a valley?", "LAKE", "Fish are caught in the lake." }
    };
    /// <summary>
    /// Six names for the two question chapters, three each: Chapter 4 uses indexes 0 to 2 and
    /// Chapter 5 uses 3 to 5.
    /// </summary>
    static readonly string[] artifacts = { "Bronze Gong", "Woven Mat", "Carved Shield", "Bead Necklace", "Bamboo Flute", "Golden Crown" };

    /// <summary>
    /// Makes each scene "Chapter1" to "Chapter5" buildable by name, each builder calling Build with
    /// its own number.
    /// </summary>
    public static void Register()
    {
        for (int chapter = 1; chapter <= 5; chapter++)
        {
            // A for loop has one chapter variable for all its iterations. Without this
            // per-iteration copy, each lambda would read the final value 6 when its scene is built
            // later.
            int n = chapter;
            Engine.RegisterScene("Chapter" + n, () => Build(n));
        }
    }

    /// <summary>
    /// Creates every object of one chapter scene and wires it into a new GameManager; chapters 4
    /// and 5 also get artifacts, questions and stronger enemies. Each call creates a whole new set
    /// of objects, so it belongs to one scene load.
    /// </summary>
    public static void Build(int chapter)
    {
        // Chapters 4 and 5 are the question chapters; this flag picks enemy HP, artifacts and
        // questions below.
        bool questionAnswer = chapter >= 4;
        var prefabs = new GameObject("Prefabs");
        // The templates hang under an inactive parent, which keeps them out of the active scene;
        // Player.Draw stops at this inactive root, so they are never printed.
        prefabs.SetActive(false);

        // The tile prefab: background, hint outline, button and its letter
        GameObject tile = Make("Tile", prefabs.transform, typeof(RectTransform), typeof(Image), typeof(Outline), typeof(Button), typeof(TileController));
        // The tile script gets the parts on its own object and a child letter text; the outline
        // starts off.
        var tileScript = tile.GetComponent<TileController>();
        tileScript.backgroundImage = tile.GetComponent<Image>();
        tileScript.outline = tile.GetComponent<Outline>();
        tileScript.outline.enabled = false;
        tileScript.letterText = Text("Letter", tile.transform);
        // An empty object serves as the projectile template.
        GameObject miniature = Make("Miniature", prefabs.transform);
        // Local helper that captures prefabs: each effect template lives under the inactive parent
        // and carries a sprite named after the look it describes.
        GameObject Effect(string name, string look)
        {
            GameObject effect = Make(name, prefabs.transform, typeof(SpriteRenderer));
            effect.GetComponent<SpriteRenderer>().sprite = Blank(look);
            return effect;
        }

        // Each later section stores its objects into fields of this component.
        var manager = Make("GameManager", null).AddComponent<GameManager>();
        manager.tilePrefab = tile;
        manager.projectilePrefab = miniature;
        manager.vfxHealPrefab = Effect("HealVFX", "healing light");
        manager.vfxStrengthPrefab = Effect("StrengthVFX", "red aura");
        manager.vfxFreezePrefab = Effect("FreezeVFX", "ice shards");
        manager.vfxPoisonPrefab = Effect("PoisonVFX", "green bubbles");
        manager.vfxDebuffPrefab = Effect("DebuffVFX", "golden sparks");

        // The world: player, camera, and each level's enemy, markers and camera bounds
        GameObject player = Make("Player", null, typeof(Animator), typeof(SpriteRenderer), typeof(Rigidbody2D));
        manager.playerTransform = player.transform;
        manager.playerAnimator = player.GetComponent<Animator>();
        manager.playerRenderer = player.GetComponent<SpriteRenderer>();
        manager.firePoint = Make("FirePoint", player.transform).transform;
        // The point sits one unit right of the player's origin and half a unit up, in local space,
        // so it moves with the player.
        manager.firePoint.localPosition = new Vector3(1f, 0.5f, 0f);
        // A camera with a 2D confiner; each level below brings its own Collider2D bounds.
        manager.virtualCamera = Make("CinemachineCamera", null, typeof(CinemachineCamera), typeof(CinemachineConfiner2D)).GetComponent<CinemachineCamera>();
        Make("EventSystem", null, typeof(EventSystem));

        // All three levels of the chapter sit side by side under this root.
        Transform world = Make("World", null).transform;
        var details = new LevelInfo[3];
        // The word list is read once from words.txt next to the executable and shared by the three
        // levels. File.ReadAllText throws if the file is missing, so the build stops here.
        var dictionary = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "words.txt")));
        for (int i = 0; i < 3; i++)
        {
            // Levels are 30 units apart: Level 1 at x 0, Level 2 at 30, Level 3 at 60.
            float x = 30f * i;
            GameObject enemy = Make("Enemy" + (i + 1), world, typeof(Animator), typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(Collider2D));
            // Marker offsets from x: the player starts at x and attacks at x + 8; the enemy starts
            // at x + 12 and attacks at x + 4. For Level 2 that gives 30, 38, 42 and 34. levelId
            // has the "ChapterN_LevelM" form that Player.Start and ProgressionManager.GetNextLevel
            // parse.
            var stage = new LevelStage
            {
                levelId = $"Chapter{chapter}_Level{i + 1}",
                levelName = "Level " + (i + 1),
                enemyTransform = enemy.transform,
                enemyAnimator = enemy.GetComponent<Animator>(),
                enemyRenderer = enemy.GetComponent<SpriteRenderer>(),
                playerStartPos = Marker("PlayerStart", world, x),
                playerAttackPos = Marker("PlayerAttack", world, x + 8f),
                enemyStartPos = Marker("EnemyStart", world, x + 12f),
                enemyAttackPos = Marker("EnemyAttack", world, x + 4f),
                levelConfiner = Make("Confiner" + (i + 1), world, typeof(Collider2D)).GetComponent<Collider2D>(),
                enemyMaxHP = questionAnswer ? 200 : 100
            };
            // Stages are appended in level order, so manager.levels and levelDetails match by
            // index.
            manager.levels.Add(stage);

            // For example, Chapter 2, Level 1 gives index 3.
            string enemyName = enemyNames[(chapter - 1) * 3 + i];
            // The icon sprite holds only a name, which Player.Draw prints in angle brackets.
            details[i] = new LevelInfo
            {
                enemyName = enemyName,
                typeIcon = Blank(enemyName + " icon"),
                abilityType = abilities[i],
                enemyDescription = $"{enemyName} guards the path of Chapter {chapter}.",
                dictionaryFile = dictionary,
                hintWords = clues[i],
                manoboWords = hinted[i]
            };
            // Only question chapters get artifact data; word chapters leave those fields at their
            // defaults.
            if (questionAnswer)
            {
                // For example, Chapter 5, Level 2 takes (5 - 4) * 3 + 1 = 4.
                string artifact = artifacts[(chapter - 4) * 3 + i];
                details[i].artifactName = artifact;
                details[i].artifactImage = Blank(artifact + " picture");
                details[i].artifactDescription = $"The {artifact} was won from {enemyName}.";
            }
        }
        // Indexed in step with manager.levels.
        manager.levelDetails = details;
        if (questionAnswer)
        {
            // Nine questions, three per level; word chapters leave chapterQuestions unset.
            manager.chapterQuestions = new QuestionData[9];
            for (int q = 0; q < 9; q++)
            {
                // Chapter 4 reads rows 0 to 8 and Chapter 5 reads rows 9 to 17, each row holding
                // question, answer and explanation in that order.
                string[] data = questions[(chapter - 4) * 9 + q];
                manager.chapterQuestions[q] = new QuestionData { question = data[0], answer = data[1], explanation = data[2] };
            }
        }

        // Audio: silent clips that last as long as the sounds would
        Transform audio = Make("Audio", null).transform;
        // Each source sits on its own child object under the Audio root, so Player.Draw reports
        // each playing source by name.
        manager.musicSource = Source("Music", audio);
        manager.musicSource.clip = Clip("battleMusic", 120f);
        manager.musicSource.loop = true;
        // Started during the build, as Play On Awake would, so the looped clip runs from the first
        // frame.
        manager.musicSource.Play(); // Play On Awake
        manager.sfxSource = Source("SFX", audio);
        manager.wordAudioSource = Source("WordSound", audio);
        manager.hintAudioSource = Source("HintSound", audio);
        manager.warningSource = Source("Warning", audio);
        manager.storyAudioSource = Source("StoryAudio", audio);
        // Each pool holds a single clip, so any pick from it yields that clip.
        manager.smallHitSounds = new[] { Clip("smallHit", 0.3f) };
        manager.mediumHitSounds = new[] { Clip("mediumHit", 0.4f) };
        manager.bigHitSounds = new[] { Clip("bigHit", 0.5f) };
        manager.threeTileSound = Clip("threeTiles", 0.3f);
        manager.fourTileSound = Clip("fourTiles", 0.3f);
        manager.fivePlusTileSound = Clip("fivePlusTiles", 0.3f);
        manager.hintSound = Clip("hint", 0.3f);
        manager.warning30SFX = Clip("warning30", 1f);
        manager.warning10SFX = Clip("warning10", 1f);
        manager.clickSFX = Clip("click", 0.1f);
        manager.attackSFX = Clip("attack", 0.5f);
        manager.enemyAttackSFX = Clip("enemyAttack", 0.5f);
        manager.winSFX = Clip("win", 1f);
        manager.loseSFX = Clip("lose", 1f);
        manager.potionSFX = Clip("potion", 0.5f);
        manager.artifactSFX = Clip("artifact", 1f);
        manager.certificateSFX = Clip("certificate", 1f);
        manager.endingStoryAudio = Clip("endingStory", 3f);

        // The HUD
        Transform canvas = Make("Canvas", null, typeof(RectTransform)).transform;
        // The HUD texts start empty, and Player.Draw skips blank texts, so they appear only once
        // something fills them.
        manager.playerNameText = Text("PlayerName", canvas);
        manager.coinText = Text("Coins", canvas);
        manager.playerHealthSlider = Make("PlayerHP", canvas, typeof(Slider)).GetComponent<Slider>();
        manager.playerHealthText = Text("PlayerHPText", canvas);
        manager.enemyNameText = Text("EnemyName", canvas);
        manager.enemyTypeImage = Make("EnemyIcon", canvas, typeof(Image)).GetComponent<Image>();
        manager.enemyAbilityText = Text("EnemyAbility", canvas);
        manager.enemyDescriptionText = Text("EnemyDescription", canvas);
        manager.enemyHealthSlider = Make("EnemyHP", canvas, typeof(Slider)).GetComponent<Slider>();
        manager.enemyHealthText = Text("EnemyHPText", canvas);
        manager.timerSlider = Make("Timer", canvas, typeof(Slider)).GetComponent<Slider>();
        manager.timerText = Text("TimerText", canvas);
        manager.statusLogText = Text("Status", canvas);
        // Three hint lines, one for each clue of a level.
        manager.hintTexts = new[] { Text("Hint1", canvas), Text("Hint2", canvas), Text("Hint3", canvas) };
        // Empty containers. Active tiles placed directly under one of them are printed by
        // Player.Draw as a single row of letters.
        manager.gridContainer = Make("Grid", canvas, typeof(RectTransform)).transform;
        manager.spellSlotContainer = Make("SpellSlot", canvas, typeof(RectTransform)).transform;
        // The attack button calls the manager directly; its label is a child, so it moves with the
        // button.
        manager.attackButton = Btn("Attack", canvas, manager.OnAttackButtonPressed);
        manager.attackBtnText = Text("AttackText", manager.attackButton.transform);
        // Created without a listener here.
        manager.scrambleButton = Btn("Scramble", canvas);

        // Potions, with their counts and the hover description
        Transform potions = Make("Potions", canvas).transform;
        // Each call hands the manager's count field over as an out argument, so the new count text
        // is written straight into it.
        manager.btnManobo = Potion("Manobo", potions, out manager.txtManoboCount);
        manager.btnBanwas = Potion("Banwas", potions, out manager.txtBanwasCount);
        manager.btnFrostbite = Potion("Frostbite", potions, out manager.txtFrostbiteCount);
        manager.btnLumad = Potion("Lumad", potions, out manager.txtLumadCount);
        manager.btnDiwata = Potion("Diwata", potions, out manager.txtDiwataCount);
        // Panels built with true start visible, for example description, Q&A, answer, help and
        // options; pause, quit, victory, defeat and leaderboard start hidden.
        manager.descriptionPanel = Panel("DescriptionPanel", canvas, true);
        manager.descriptionText = Text("Description", manager.descriptionPanel.transform);

        // Q&A: the question panel and the answer panel
        manager.qaPanel = Panel("QAPanel", canvas, true, typeof(Animator));
        // The animator sits on the panel's own object, added through Panel's component list.
        manager.qaPanelAnimator = manager.qaPanel.GetComponent<Animator>();
        manager.questionText = Text("Question", manager.qaPanel.transform);
        manager.explanationText = Text("Explanation", manager.qaPanel.transform);
        // Answer tiles get their own container inside the answer panel, apart from the main grid.
        manager.answerPanel = Panel("AnswerPanel", canvas, true);
        manager.answerTileContainer = Make("AnswerTiles", manager.answerPanel.transform, typeof(RectTransform)).transform;

        // Pause menu, help, options and quit
        manager.pauseMenuPanel = Panel("PauseMenu", canvas, false);
        // Each pause-menu entry forwards its click to a GameManager method.
        Btn("Resume", manager.pauseMenuPanel.transform, manager.TogglePause);
        Btn("Options", manager.pauseMenuPanel.transform, manager.OpenOptions);
        Btn("Help", manager.pauseMenuPanel.transform, manager.OpenHelpPanel);
        Btn("Quit", manager.pauseMenuPanel.transform, manager.OpenQuitConfirmation);
        manager.helpPanel = Panel("HelpPanel", canvas, true);
        Text("HelpText", manager.helpPanel.transform, "Spell a word from the tiles and attack before the timer runs out.");
        manager.closeHelpButton = Btn("CloseHelp", manager.helpPanel.transform);
        manager.optionsPanel = Panel("OptionsPanel", canvas, true);
        manager.musicSlider = Make("MusicVolume", manager.optionsPanel.transform, typeof(Slider)).GetComponent<Slider>();
        manager.sfxSlider = Make("SFXVolume", manager.optionsPanel.transform, typeof(Slider)).GetComponent<Slider>();
        manager.optionsBackButton = Btn("OptionsBack", manager.optionsPanel.transform);
        manager.quitConfirmationPanel = Panel("QuitPanel", canvas, false);
        Text("QuitText", manager.quitConfirmationPanel.transform, "Quit the game?");
        manager.quitYesButton = Btn("QuitYes", manager.quitConfirmationPanel.transform);
        manager.quitNoButton = Btn("QuitNo", manager.quitConfirmationPanel.transform);

        // End of a level, a chapter and the game
        manager.victoryPanel = Panel("VictoryPanel", canvas, false);
        // The title starts empty, unlike the fixed defeat text.
        manager.victoryTitleText = Text("VictoryTitle", manager.victoryPanel.transform);
        manager.defeatPanel = Panel("DefeatPanel", canvas, false);
        Text("DefeatText", manager.defeatPanel.transform, "You were defeated. Press Enter to retry.");
        manager.artifactPanel = Panel("ArtifactPanel", canvas, true);
        manager.artifactNameText = Text("ArtifactName", manager.artifactPanel.transform);
        manager.artifactImageDisplay = Make("ArtifactImage", manager.artifactPanel.transform, typeof(Image)).GetComponent<Image>();
        manager.artifactDescriptionText = Text("ArtifactDescription", manager.artifactPanel.transform);
        Btn("ArtifactOkay", manager.artifactPanel.transform, manager.OnArtifactOkayClicked);
        manager.endingStoryPanel = Panel("EndingStoryPanel", canvas, true);
        Text("EndingStoryText", manager.endingStoryPanel.transform, "Peace returns to the land of the Manobo.");
        // Only the button's GameObject is stored, with its click already wired.
        manager.pressEnterButton = Btn("PressEnter", manager.endingStoryPanel.transform, manager.OnPressEnterButtonClicked).gameObject;
        manager.certificatePanel = Panel("CertificatePanel", canvas, true);
        Text("CertificateTitle", manager.certificatePanel.transform, "Certificate of Completion");
        manager.certificateNameText = Text("CertificateName", manager.certificatePanel.transform);
        manager.certificateDateText = Text("CertificateDate", manager.certificatePanel.transform);
        Btn("Print", manager.certificatePanel.transform, manager.PrintCertificate);
        Btn("Done", manager.certificatePanel.transform, manager.OnCertificateDoneClicked);

        // The other managers of the scene
        var leaderboard = Make("LeaderboardManager", null).AddComponent<LeaderboardManager>();
        // This panel belongs to LeaderboardManager, not GameManager, and starts hidden until
        // OpenLeaderboard activates it.
        leaderboard.leaderboardPanel = Panel("LeaderboardPanel", canvas, false);
        leaderboard.recordsText = Text("Records", leaderboard.leaderboardPanel.transform);
        // LevelEndManager needs no references, since CompleteLevel reads ProgressionManager.I.
        Make("LevelEndManager", null, typeof(LevelEndManager));
        // The story panel carries StoryController, which on Enter calls BeginLevelLogic on this
        // manager and destroys the panel.
        GameObject story = Panel("StoryPanel", canvas, true, typeof(StoryController));
        story.GetComponent<StoryController>().gameManager = manager;
        Text("StoryText", story.transform, $"Chapter {chapter}: the journey goes on. Press Enter.");
        // The debug loader shares the scene's manager, player and camera.
        var debug = Make("DebugLevelLoader", null).AddComponent<DebugLevelLoader>();
        debug.gameManager = manager;
        debug.playerTransform = player.transform;
        debug.virtualCamera = manager.virtualCamera;
    }

    /// <summary>
    /// Creates a GameObject with the given components; with a null parent it becomes a scene root.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        // Passing false keeps the local position, rotation and scale instead of recomputing them
        // to hold the world placement.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Like Make, but also sets the starting active state; false hides the panel together with
    /// every child.
    /// </summary>
    static GameObject Panel(string name, Transform parent, bool active, params Type[] components)
    {
        GameObject panel = Make(name, parent, components);
        panel.SetActive(active);
        return panel;
    }

    /// <summary>
    /// The default empty text is left out by Player.Draw.
    /// </summary>
    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var label = Make(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Every button gets an Image as its graphic; a listener is added only when one is given.
    /// </summary>
    static Button Btn(string name, Transform parent, UnityAction onClick = null)
    {
        var button = Make(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// The count label is a child of the button, named after it, such as "ManoboCount".
    /// </summary>
    static Button Potion(string name, Transform parent, out TextMeshProUGUI count)
    {
        Button button = Btn(name, parent);
        count = Text(name + "Count", button.transform);
        return button;
    }

    static Transform Marker(string name, Transform parent, float x)
    {
        Transform marker = Make(name, parent).transform;
        // Sets the world position rather than the local one, so the marker lands at x whatever the
        // parent's placement.
        marker.position = new Vector3(x, 0f, 0f);
        return marker;
    }

    static AudioSource Source(string name, Transform parent) => Make(name, parent, typeof(AudioSource)).GetComponent<AudioSource>();

    /// <summary>
    /// One channel at 1000 samples a second, so seconds * 1000 samples last exactly that long: 0.3
    /// gives 300 samples, or 0.3 s. The cast truncates, so fractions of a millisecond are dropped.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    /// <summary>
    /// A sprite that holds only a name, which Player.Draw prints.
    /// </summary>
    static Sprite Blank(string name) => new Sprite { name = name };
}
