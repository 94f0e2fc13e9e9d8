using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drives one battle scene: a list of LevelStage entries fought in order, in Word Battle mode
/// (dictionary words from a letter grid) or Q&amp;A mode (spell a fixed answer). Update reads
/// Enter, P, Tab, Space, Backspace and typed letters. Attacks, enemy turns, wins and losses run as
/// coroutines, guarded by isAnimating and isTimerRunning.
/// </summary>
public class GameManager : MonoBehaviour
{
    [Header("Game Mode")]
    public GameMode currentGameMode = GameMode.WordBattle;

    [Header("Q&A System Panels")]
    public QuestionData[] chapterQuestions = new QuestionData[0];
    public GameObject qaPanel;
    public Animator qaPanelAnimator;
    public TextMeshProUGUI questionText;
    public TextMeshProUGUI explanationText;

    [Tooltip("How fast the text types out (seconds per letter)")]
    public float typingSpeed = 0.02f; 

    [Header("Q&A Answer Reveal")]
    public GameObject answerPanel;
    public Transform answerTileContainer;
    public float answerTileSpawnDelay = 0.1f;
    [Tooltip("Size multiplier for the tiles inside the Answer Panel (1 = Normal, 0.5 = Half Size)")]
    public float answerTileScale = 1f;

    [Tooltip("Adjust this to increase/decrease the gap between letters")]
    public float answerLetterSpacing = 15f;

    [Header("Q&A Progress")]
    public int questionsPerLevel = 3;
    private int questionsAnswered = 0;
    private string currentAnswer = "";
    private QuestionData currentQuestionData;
    private List<QuestionData> remainingQuestions = new List<QuestionData>();
    /// <summary>
    /// Set once an explanation has been typed, or shown after a correct answer. Cleared on level
    /// load and when moving to the next question.
    /// </summary>
    private bool isExplanationAlreadyTyped = false;

    public AudioSource musicSource;
    public AudioSource sfxSource;

    [Header("Damage Hit Sounds")]
    public AudioClip[] smallHitSounds = new AudioClip[0]; // Light taps, paper hits
    public AudioClip[] mediumHitSounds = new AudioClip[0]; // Solid impact
    public AudioClip[] bigHitSounds = new AudioClip[0]; // Heavy crunch, breaking

    [Header("Word Length Sounds")]
    public AudioSource wordAudioSource;
    public AudioClip threeTileSound;
    public AudioClip fourTileSound;
    public AudioClip fivePlusTileSound;

    [Header("Hint Sound")]
    public AudioSource hintAudioSource;
    public AudioClip hintSound;

    [Header("Timer Warning Sounds")]
    public AudioSource warningSource; // Dedicated source for the alert
    public AudioClip warning30SFX;    // The sound at 30 seconds left
    public AudioClip warning10SFX;    // The sound at 10 seconds left
    /// <summary>
    /// Each warning plays once per timer run. Both flags are cleared whenever the timer restarts.
    /// </summary>
    private bool played30Warning = false;
    private bool played10Warning = false;

    [Header("Audio Clips")]
    public AudioClip clickSFX;
    public AudioClip attackSFX;
    public AudioClip enemyAttackSFX;
    public AudioClip winSFX;
    public AudioClip loseSFX;
    public AudioClip potionSFX;
    public AudioClip artifactSFX;
    public AudioClip certificateSFX;

    [Header("End Game UI")]
    public GameObject victoryPanel;
    public TextMeshProUGUI victoryTitleText;
    public GameObject defeatPanel;

    [Header("Final Chapter Story Setup")]
    public GameObject endingStoryPanel; 
    public AudioSource storyAudioSource; 
    public AudioClip endingStoryAudio; 
    public GameObject pressEnterButton; // Assign the PressEnterButton GameObject here
    private bool waitingForEndingStoryInput = false;
    private Coroutine blinkCoroutine;

    [Header("Certificate Setup")]
    public GameObject certificatePanel; // Assign the CertificatePanel
    public TextMeshProUGUI certificateNameText;
    public TextMeshProUGUI certificateDateText;
    private bool waitingForCertificateInput = false;

    [Header("Artifact Setup")]
    public GameObject artifactPanel; 
    public TextMeshProUGUI artifactNameText;
    public UnityEngine.UI.Image artifactImageDisplay;
    public TextMeshProUGUI artifactDescriptionText;
    private bool waitingForArtifactInput = false;

    [Header("Enemy UI Settings")]
    public TextMeshProUGUI enemyNameText;     
    public UnityEngine.UI.Image enemyTypeImage; 
    public TextMeshProUGUI enemyAbilityText; 
    public TextMeshProUGUI enemyDescriptionText;
    /// <summary>
    /// Uses the same level index as levels, so entry i must describe levels[i]. Start only logs a
    /// warning when the counts differ, and lookups past the end are skipped.
    /// </summary>
    public LevelInfo[] levelDetails = new LevelInfo[0];
   
    [Header("UI Control")]
    public Button attackButton;
    public TextMeshProUGUI attackBtnText;
    public Button scrambleButton;
    public GameObject pauseMenuPanel;
    public TextMeshProUGUI coinText;
    public TextMeshProUGUI statusLogText;

    [Header("Help System")]
    public GameObject helpPanel;
    public Button closeHelpButton;

    [Header("Options UI")]
    public GameObject optionsPanel;
    public Slider musicSlider;
    public Slider sfxSlider;
    public Button optionsBackButton;

    [Header("Quit Confirmation")]
    public GameObject quitConfirmationPanel;
    public Button quitYesButton;
    public Button quitNoButton;

    [Header("Timer UI")]
    public Slider timerSlider;
    public TextMeshProUGUI timerText;
    public float levelDuration = 60f;
    /// <summary>
    /// Static so the chapter total survives scene reloads. It is reset only when level index 0
    /// loads, and it grows only while the timer runs unpaused.
    /// </summary>
    public static float totalChapterSeconds = 0f; // This keeps the count even when scenes reload!
    private float hintTimer = 0f;
    /// <summary>
    /// With 10, the current hint word's letters glow one at a time at 10 s, 20 s, 30 s and so on of
    /// running time.
    /// </summary>
    public float hintInterval = 10f; // reveal a letter every interval
    private string hintWord = "";
    private int hintLetterIndex = 0;
    [Tooltip("Time in seconds to run to enemy (Lower = Faster)")]
    public float moveDuration = 0.5f;
    [Tooltip("Time to walk to the next level area")]
    public float levelTransitionDuration = 3.0f;

    [Header("Potion Description")]
    public GameObject descriptionPanel;
    public TextMeshProUGUI descriptionText;

    [Header("Potion Visual Effects")]
    public GameObject vfxHealPrefab;
    public GameObject vfxStrengthPrefab;
    public GameObject vfxFreezePrefab;
    public GameObject vfxPoisonPrefab; // Green bubbles/particles
    public GameObject vfxDebuffPrefab;  // Red bubbles/particles
    private bool isManoboMightActive = false;
    private bool isFrostbiteActive = false;
    private bool isLumadPoisonActive = false;
    private bool isDiwataDebuffActive = false;
   
    [Header("Potion Inventory UI")]
    public Button btnManobo;                 
    public TextMeshProUGUI txtManoboCount;
    public Button btnBanwas;     
    public TextMeshProUGUI txtBanwasCount;  
    public Button btnFrostbite;    
    public TextMeshProUGUI txtFrostbiteCount;
    public Button btnLumad;    
    public TextMeshProUGUI txtLumadCount;
    public Button btnDiwata;    
    public TextMeshProUGUI txtDiwataCount;

    [Header("Sorting Order Control")]
    public SpriteRenderer playerRenderer;
    /// <summary>
    /// Applied as sortingOrder to the player and enemy SpriteRenderers. Only the relative order of
    /// the two values matters.
    /// </summary>
    [SerializeField] private int frontOrder = 20; // Higher number draws ON TOP
    [SerializeField] private int backOrder = 10;  // Lower number draws BEHIND
    /// <summary>
    /// Set by the enemy's attack on level index 2. It costs 15 HP at the start of the player's next
    /// attack, then clears.
    /// </summary>
    private bool isPlayerPoisoned = false;
    private bool isLumadReady = false; // True only if the potion was used
    /// <summary>
    /// Set after an attack made while Lumad's poison was armed. It deals 10 damage at the end of
    /// the enemy's next turn, then clears.
    /// </summary>
    private bool isEnemyPoisoned = false;
    private GameObject activePlayerPoisonVFX; // Track player poison
    private GameObject activePoisonVFX;

    [Header("Ranged Combat")]
    public GameObject projectilePrefab; // Drag the Miniature Prefab here
    public Transform firePoint;         // Drag the empty arrow start point here
   
    [Header("Player Name System")]
    public TextMeshProUGUI playerNameText;

    [Header("Defeat Input")]
    public bool waitingForRetryInput = false;
   
    [Header("Adventure Configuration")]
    public List<LevelStage> levels = new List<LevelStage>();
    /// <summary>
    /// Static, so it outlives scene reloads. BeginLevelLogic resets it from the saved map node id.
    /// </summary>
    public static int currentLevelIndex = 0;
    public CinemachineCamera virtualCamera;
   
    [Header("Player Settings")]
    public Animator playerAnimator;
    public Transform playerTransform;

    [Header("Health UI")]
    public Slider playerHealthSlider;
    public TextMeshProUGUI playerHealthText;
    public Slider enemyHealthSlider;
    public TextMeshProUGUI enemyHealthText;

    [Header("Attack & Death Timing")]
    public float attackHitDelay = 0.3f;
    public float attackHoldDuration = 1.0f;
    public float deathDuration = 1.5f;

    [Header("Map Progression")]
    public LevelEndManager levelEndManager;
    private bool waitingForNextChapterInput = false;
   
    [Header("Global Settings")]
    public int gridWidth = 4;
    public int gridHeight = 4;
    [Tooltip("Base damage per letter")]
    public int damagePerLetter = 5;
   
    [Header("Prefabs")]
    public GameObject tilePrefab;
   
    [Header("Containers")]
    public Transform gridContainer;
    public Transform spellSlotContainer;

    // Internal Variables
    [System.NonSerialized] public string currentWord;
    private LevelStage currentStage;
    private Coroutine statusFadeCoroutine;
    /// <summary>
    /// Slot i shows the i-th hint/word pair of the current LevelInfo. Slots past the shorter of the
    /// two arrays are blanked.
    /// </summary>
    public TextMeshProUGUI[] hintTexts = new TextMeshProUGUI[0]; // Assign hintTexts[0], [1], [2]

    /// <summary>
    /// Words whose letters were placed on the current grid. The hint system picks from this list,
    /// and words leave it once used.
    /// </summary>
    private List<string> currentGridWords = new List<string>(); // Tracks specific words for THIS grid

    private List<string> validWordsList = new List<string>();
    private List<char> dynamicLetterPool = new List<char>();
    /// <summary>
    /// Hint and keyboard lookups read this list. When it is empty, keyboard input scans
    /// gridContainer instead.
    /// </summary>
    [System.NonSerialized] public List<TileController> allTiles = new List<TileController>(); // Stores actual tiles
    /// <summary>
    /// Selection order is the word order: tiles are appended when picked and removed individually
    /// when unpicked.
    /// </summary>
    private List<TileController> selectedTiles = new List<TileController>();
    private HashSet<string> underlinedWords = new HashSet<string>(); // tracks which words are already displayed underlined

    private HashSet<string> validWords = new HashSet<string>();
    /// <summary>
    /// Words already used to attack. Cleared on each level load and whenever every dictionary word
    /// that fits has been used.
    /// </summary>
    private HashSet<string> usedWordsRound = new HashSet<string>();
   
    private int playerCurrentHP = 100;
    private int playerMaxHP = 100;
    private int enemyCurrentHP = 100;
    private int coins = 0;
    private bool isPaused = false;
    private int qtyManobo = 0;   
    private int qtyBanwas = 0;  
    private int qtyFrostbite = 0; 
    private int qtyLumad = 0;     
    private int qtyDiwata = 0;   
    private float currentTimer;
    private bool isTimerRunning = false;
    private bool isAnimating = false;
    private bool isLevelOver = false;
    private bool isWinSequenceStarted = false;
    /// <summary>
    /// pendingDamage holds the damage, Manobo Might bonus included, computed before that flag is
    /// cleared.
    /// </summary>
    private int pendingDamage;
    private string pendingWord;
    /// <summary>
    /// Per-letter score. Any character not listed scores 1 in CalculateDamage.
    /// </summary>
    private Dictionary<char, int> letterScores = new Dictionary<char, int>
    {
        { 'A', 1 }, { 'E', 1 }, { 'I', 1 }, { 'O', 1 }, { 'U', 1 }, // Vowels
        { 'N', 1 }, { 'R', 1 }, { 'T', 1 }, { 'L', 1 }, { 'S', 1 }, // Common
        { 'D', 2 }, { 'G', 2 },
        { 'B', 3 }, { 'C', 3 }, { 'M', 3 }, { 'P', 3 },
        { 'F', 4 }, { 'H', 4 }, { 'V', 4 }, { 'W', 4 }, { 'Y', 4 },
        { 'K', 5 },
        { 'J', 8 }, { 'X', 8 },
        { 'Q', 10 }, { 'Z', 10 }
    };
    /// <summary>
    /// Wires the UI and loads coins, potions and the player name. Then it either starts the level
    /// or, on the first level of a chapter with a StoryController present, leaves that to the
    /// controller.
    /// </summary>
    private void Start()
    {
        levelEndManager = FindFirstObjectByType<LevelEndManager>();
        if (currentLevelIndex < 0) currentLevelIndex = 0;

        if (tilePrefab == null) Debug.LogError("Error: 'Tile Prefab' is empty!");
        if (gridContainer == null) Debug.LogError("Error: 'Grid Container' is empty!");
        // Under a Canvas, earlier siblings draw behind later ones, so the grid goes to the back
        // and the player to the front.
        if (gridContainer) gridContainer.SetAsFirstSibling();
        if (playerTransform) playerTransform.SetAsLastSibling();

        if (endingStoryPanel != null) endingStoryPanel.SetActive(false);
        if (certificatePanel != null) certificatePanel.SetActive(false);
        if (pressEnterButton != null) pressEnterButton.SetActive(false);

        if (artifactPanel != null) artifactPanel.SetActive(false);

        if (playerTransform)
        {
            Rigidbody2D rb = playerTransform.GetComponent<Rigidbody2D>();
            // Kinematic so MoveToPosition can set the position each frame without gravity or
            // collisions interfering.
            if (rb) rb.bodyType = RigidbodyType2D.Kinematic;
        }

        SetupUIListeners();

        // Listeners are cleared first so OnScrambleButtonClicked is not called twice per click if
        // it is also wired in the Inspector.
        if (scrambleButton) { scrambleButton.onClick.RemoveAllListeners(); scrambleButton.onClick.AddListener(OnScrambleButtonClicked); }

        // Safety Check
        if (levelDetails.Length != levels.Count)
        {
            Debug.LogWarning("LevelDetails count does not match Levels count!");
        }

        LoadShopData();
        LoadPlayerName();

        // The camera stays unattached until a level transition reconnects it.
        if (virtualCamera != null) virtualCamera.Follow = null;

        // 1. Check if we are entering a level and if it's the first level
        string currentId = ProgressionManager.I.save.currentMapNodeId;
        // Only node ids ending in "_Level1" get the story intro.
        bool isFirstLevelOfChapter = currentId.EndsWith("_Level1");
       
        // 2. Find the Story Controller
        StoryController storyController = FindFirstObjectByType<StoryController>();

        // 3. DECIDE: Story or Game?
        if (storyController != null && isFirstLevelOfChapter)
        {
            // Scenario: First Level + Story Controller exists
            // ACTION: DO NOTHING. The StoryController will handle the rest.
            // We rely on the controller to call BeginLevelLogic() when the player hits Enter.
            Debug.Log("Showing story for: " + currentId);
        }
        else
        {
            // Scenario: Not first level, OR Story Controller missing
            // ACTION: Start the game immediately.
            if (storyController != null && !isFirstLevelOfChapter)
            {
                // Destroy the controller so it doesn't conflict
                Destroy(storyController.gameObject);
            }

            // Runs synchronously inside Start here. When a story is shown, the StoryController
            // calls it later instead.
            BeginLevelLogic();
        }
    }
    /// <summary>
    /// Public entry point, also called by StoryController. It picks the game mode, maps the saved
    /// map node id to an index in levels and loads that level. It only logs and returns when
    /// ProgressionManager or its save is missing, or when the id is not in levels.
    /// </summary>
    public void BeginLevelLogic()
    {
        if (ProgressionManager.I == null || ProgressionManager.I.save == null)
        {
            Debug.LogError("BeginLevelLogic: ProgressionManager or SaveData is NULL!");
            return;
        }

        string currentLevelId = ProgressionManager.I.save.currentMapNodeId;
        Debug.Log("BEGIN LEVEL → " + currentLevelId);
        // Determine the Game Mode right where current level info is finalized.
        if (currentLevelId.StartsWith("Chapter4") || currentLevelId.StartsWith("Chapter5"))
        {
            // Chapters 4 and 5 play Q&A; every other id prefix plays Word Battle.
            currentGameMode = GameMode.QuestionAnswer;
            Debug.Log("Game Mode: Q&A");
            if (qaPanel != null) qaPanel.SetActive(false);

            // Show the answer panel in Q&A mode
            if (answerPanel != null) answerPanel.SetActive(true);
        }
        else
        {
            currentGameMode = GameMode.WordBattle;
            Debug.Log("Game Mode: Word Battle");
            if (qaPanel != null) qaPanel.SetActive(false);
            if (answerPanel != null) answerPanel.SetActive(false); // Keep hidden in battle
            if (artifactPanel != null) artifactPanel.SetActive(false);
        }
        for (int i = 0; i < levels.Count; i++)
        Debug.Log($"levels[{i}].levelId = {levels[i].levelId}");

        // Ids must match exactly. The index found here replaces whatever value was left in the
        // static currentLevelIndex.
        int index = levels.FindIndex(l => l.levelId == currentLevelId);
        if (index == -1)
        {
            Debug.LogError("BeginLevelLogic: Level '" + currentLevelId + "' not found in levels list!");
            return;
        }

        currentLevelIndex = index;
        currentStage = levels[currentLevelIndex];

        // Update Enemy UI
        if (currentLevelIndex < levelDetails.Length)
        {
            LevelInfo info = levelDetails[currentLevelIndex];
            if (info != null)
            {
                if (enemyNameText) enemyNameText.text = info.enemyName;
                if (enemyDescriptionText) enemyDescriptionText.text = info.enemyDescription;

                if (enemyTypeImage)
                {
                    if (info.typeIcon != null)
                    {
                        enemyTypeImage.sprite = info.typeIcon;
                        enemyTypeImage.gameObject.SetActive(true);
                    }
                    else
                    {
                        enemyTypeImage.gameObject.SetActive(false);
                    }
                }
            }
        }

        // The mode must already be set, because LoadLevel branches on it for hints, dictionary and
        // grid.
        LoadLevel(currentLevelIndex);
        ResetHintSystem();
    }


    /// <summary>
    /// Handles per-frame input and the timer. Enter goes to the first matching state in a fixed
    /// priority: artifact, certificate, ending story, chapter win, retry, then attack. It returns
    /// after that, so one press never triggers two of them.
    /// </summary>
    private void Update()
    {
        // Prevent "stuck button" glitch by clearing the selected UI object.
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Update keeps running when Time.timeScale is 0, so Enter still works on the defeat
        // screen.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Debug.Log("⏎ ENTER KEY DETECTED");

            // 1. Artifact Panel is waiting?
            if (waitingForArtifactInput)
            {
                OnArtifactOkayClicked();
                return;
            }

            // 2. Certificate is waiting?
            if (waitingForCertificateInput)
            {
                OnCertificateDoneClicked();
                return;
            }

            // 3. Ending Story is waiting?
            if (waitingForEndingStoryInput)
            {
                if (storyAudioSource != null) storyAudioSource.Stop();
                if (blinkCoroutine != null) StopCoroutine(blinkCoroutine);
                ShowCertificate();
                return;
            }

            // 4. Win state is waiting?
            if (waitingForNextChapterInput)
            {
                Debug.Log("✅ WAITING FLAG IS TRUE — PROCEEDING");
               
                // Check if we are ending the game (Final Level of Chapter 5)
                if (currentStage != null && currentStage.levelId == "Chapter5_Level3")
                {
                    // Only Chapter5_Level3 leads into the ending story and certificate. Every
                    // other chapter win goes to the map.
                    ShowEndingStory();
                }
                else
                {
                    // Normal chapter transition
                    ProceedToMap();
                }
                return;
            }

            // 5. Standard Retry (Lose state)
            if (waitingForRetryInput)
            {
                RetryLevel();
                return;
            }

            // 6. Gameplay Attack
            if (attackButton != null && attackButton.interactable &&
                selectedTiles.Count > 0 && !isAnimating)
            {
                OnAttackButtonPressed();
                return;
            }
        }

        // Check if "P" was pressed
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (waitingForCertificateInput)
            {
                PrintCertificate(); // Capture screenshot
            }
        }

        // OPEN/CLOSE HELP PANEL (Tab)
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Check if it is currently open
            if (helpPanel != null && helpPanel.activeSelf)
            {
                CloseHelpPanel(); // Close it gracefully
            }

            else
            {
                OpenHelpPanel(); // This handles pausing, deactivating menu, etc.

            }
        }

        // Space toggles pause even mid-animation. The return below then blocks typing and freezes
        // the countdown.
        if (Input.GetKeyDown(KeyCode.Space)) TogglePause();

        // Everything below, including the countdown, runs only while the timer runs unpaused.
        if (isPaused || !isTimerRunning) return;

        if (!isAnimating)
        {
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                if (selectedTiles.Count > 0)
                {
                    TileController lastTile = selectedTiles[selectedTiles.Count - 1];
                    // Backspace removes only the most recently placed tile.
                    HandleTileClick(lastTile);
                }
            }
            else if (!string.IsNullOrEmpty(Input.inputString))
            {
                // Each typed letter takes the first grid tile with that letter. HandleTileClick
                // moves it to the spell slot, so typing the same letter again finds the next one.
                foreach (char c in Input.inputString)
                {
                    if (char.IsLetter(c))
                    {
                        char upperChar = char.ToUpper(c);
                        TileController foundTile = null;

                        if (allTiles != null && allTiles.Count > 0)
                        {
                            // --- METHOD A: USE STORED LIST ---
                            foundTile = allTiles.FirstOrDefault(t =>
                                t != null &&           // Prevents NullReferenceException
                                !t.isInSpellSlot &&
                                t.MyLetter == upperChar);
                        }
                        else
                        {
                            // --- METHOD B: FIND AUTOMATICALLY ---
                            foundTile = gridContainer.GetComponentsInChildren<TileController>()
                                .FirstOrDefault(t =>
                                    t != null &&
                                    !t.isInSpellSlot &&
                                    t.MyLetter == upperChar);
                        }

                        if (foundTile != null)
                        {
                            HandleTileClick(foundTile);
                        }
                    }
                }
            }

        }
        // Only reached while the timer runs unpaused, because of the return above.
        currentTimer -= Time.deltaTime;

      

        if (!isPaused && isTimerRunning)
        {
            // Chapter time counts only running timer time, not animations, panels or pauses.
            totalChapterSeconds += Time.deltaTime;

            hintTimer += Time.deltaTime;
            if (hintTimer >= hintInterval)
            {
                ShowNextHintLetter();
                // Reset after each hint, so hints come every hintInterval seconds of running time.
                hintTimer = 0f;
            }
        }



        // The slider expects a 0..1 range; 45 s left of 60 gives 0.75.
        if (timerSlider) timerSlider.value = currentTimer / levelDuration;
        if (timerText)
        {
            // Ceil keeps the display at 1 until the timer actually reaches 0; 0.3 s left shows 1.
            timerText.text = Mathf.CeilToInt(currentTimer).ToString();
            if (currentTimer <= 10f) timerText.color = Color.red;
            else if (currentTimer <= 30f) timerText.color = Color.yellow;
            else timerText.color = Color.green;
        }
        // 30 SECONDS WARNING
        if (currentTimer <= 30f && currentTimer > 10f && !played30Warning)
        {
            // Fires once when the timer crosses 30 s. The flag is cleared again whenever the timer
            // is refilled.
            warningSource.clip = warning30SFX;
            warningSource.Play();
            played30Warning = true;
        }

        // 10 SECONDS WARNING
        if (currentTimer <= 10f && currentTimer > 0f && !played10Warning)
        {
            warningSource.Stop(); // Stop the 30s sound quickly
            warningSource.clip = warning10SFX;
            warningSource.Play();
            played10Warning = true;
        }

        // Time running out costs the turn: the selection returns to the grid and the enemy
        // attacks.
        if (currentTimer <= 0f)
        {
            if (warningSource != null) warningSource.Stop();
            // Cleared first so this block runs only once. From the next frame, the return near the
            // top skips the countdown.
            isTimerRunning = false;
            attackButton.interactable = false;
            foreach (var tile in selectedTiles)
            {
                tile.transform.SetParent(gridContainer);
                tile.isInSpellSlot = false;
                tile.backgroundImage.color = Color.white;
            }
            selectedTiles.Clear();
            // With the selection now empty, this disables the attack button.
            ValidateWord();
            UpdateStatus("Time's Up!", 2f);
            StartCoroutine(EnemyAttackSequence());
        }
       
    }


    /// <summary>
    /// Rebuilds the level at index. It resets buffs, poison, flags, HP, enemy and player positions,
    /// camera bounds, grid and timer. In Q&amp;A mode it also picks this level's question batch.
    /// Out-of-range indexes are logged and ignored.
    /// </summary>
    public void LoadLevel(int index)
    {
        Debug.Log($"🎮 === LOAD LEVEL {index} ===");

        if (index >= levels.Count)
        {
            Debug.LogError($"❌ Level index out of range: {index}");
            return;
        }
        if (index == 0)
        {
            // Level 0 starts a new chapter run, so the static chapter time restarts. A retry of
            // level 0 restarts it too.
            totalChapterSeconds = 0f;
        }

        currentStage = levels[index];


        UpdateEnemyUI(index);
        UpdateHintsForLevel(index);

        isManoboMightActive = false;
        isFrostbiteActive = false;
        isLumadPoisonActive = false;
        isDiwataDebuffActive = false;
        isPlayerPoisoned = false;
        isEnemyPoisoned = false;
        // The VFX go with the flags, so no poison particles linger on a fresh level.
        if (activePlayerPoisonVFX != null) Destroy(activePlayerPoisonVFX);
        if (activePoisonVFX != null) Destroy(activePoisonVFX);
        isLevelOver = false;
        isWinSequenceStarted = false;
        isExplanationAlreadyTyped = false;
        waitingForEndingStoryInput = false;
        waitingForCertificateInput = false;
        waitingForArtifactInput = false;
        questionsAnswered = 0;
        // Reset health
        playerCurrentHP = playerMaxHP;
        // Enemy HP comes from the stage. Player HP always refills to playerMaxHP.
        enemyCurrentHP = currentStage.enemyMaxHP;

        // Hide all enemies first
        foreach (var stage in levels)
            if (stage.enemyTransform) stage.enemyTransform.gameObject.SetActive(false);

        // Setup Enemy
        if (currentStage.enemyTransform)
        {
            // Only the current stage's enemy stays active; the loop above hid all the others.
            currentStage.enemyTransform.gameObject.SetActive(true);
            currentStage.enemyTransform.SetAsLastSibling();
            if (currentStage.enemyStartPos) currentStage.enemyTransform.position = currentStage.enemyStartPos.position;

            Rigidbody2D rb = currentStage.enemyTransform.GetComponent<Rigidbody2D>();
            // Kinematic for the same reason as the player: scripted moves set the position
            // directly.
            if (rb) rb.bodyType = RigidbodyType2D.Kinematic;
        }

        // Setup Player
        if (playerTransform && currentStage.playerStartPos)
        {
            playerTransform.position = currentStage.playerStartPos.position;
        }

        // 1. DISCONNECT CAMERA (Prevent it from snapping to wrong position)
        if (virtualCamera != null)
        {
            // Detached first so the camera does not jump while the player and bounds change.
            virtualCamera.Follow = null;
        }

        // 2. UPDATE CAMERA BOUNDS (Move the "Wall" to the current level)
        if (virtualCamera != null)
        {
            var confiner = virtualCamera.GetComponent<CinemachineConfiner2D>();
            if (confiner != null && currentStage.levelConfiner != null)
            {
                confiner.BoundingShape2D = currentStage.levelConfiner;
                // Needed after changing BoundingShape2D, so the confiner recomputes its cached
                // bounds.
                confiner.InvalidateBoundingShapeCache();
                Debug.Log("📷 Camera confiner updated");
            }
        }


        // Each level starts with every dictionary word available again.
        usedWordsRound.Clear();

        if (currentGameMode == GameMode.QuestionAnswer)
        {
            // Q&A LOAD LOGIC
            // 1. Clear Visual Answer Tiles
            if (answerTileContainer != null)
            {
                // Destroy is deferred to the end of the frame, so these rows still exist for the
                // rest of this call.
                foreach (Transform child in answerTileContainer) Destroy(child.gameObject);
            }

            // 2. SELECT UNIQUE Q&A FOR THIS LEVEL
            // 'index' is 0 for Level 1, 1 for Level 2, etc.
            int startIndex = index * questionsPerLevel;

            // Check bounds to prevent crash if running out of questions
            if (chapterQuestions != null && startIndex < chapterQuestions.Length)
            {
                // When startIndex is at or past the end of chapterQuestions, this block is skipped
                // and remainingQuestions keeps whatever the previous batch left.
                List<QuestionData> levelBatch = new List<QuestionData>();

                // Grab the level's questions (or fewer if at the end)
                for (int i = 0; i < questionsPerLevel; i++)
                {
                    if (startIndex + i < chapterQuestions.Length)
                    {
                        levelBatch.Add(chapterQuestions[startIndex + i]);
                    }
                }

                // KEEP THE LAST QUESTION FOR LAST
                // We pull out the last question, shuffle the rest, then add it back to the end.
                if (levelBatch.Count > 1)
                {
                    // 1. Grab the last item
                    QuestionData lastQuestion = levelBatch.Last();

                    // 2. Remove it from the batch
                    levelBatch.RemoveAt(levelBatch.Count - 1);

                    // 3. Shuffle the remaining questions
                    levelBatch = levelBatch.OrderBy(x => Random.value).ToList();

                    // 4. Add the last question back to the end
                    levelBatch.Add(lastQuestion);
                }

                // The batch keeps its final question last. Questions 3, 4, 5 may play as 4, 3, 5,
                // but 5 always comes last.
                remainingQuestions = levelBatch;
            }

            // 3. Start Level Logic (Draws the FIRST question from our batch)
            PrepareNextQuestionData();
            // PrepareNextQuestionData must run first, because GenerateGrid reads currentAnswer and
            // dynamicLetterPool.
            GenerateGrid();
        }
        else
        {
            // Fills validWords and the letter pool that GenerateGrid draws from, so it must come
            // first.
            InitializeDictionaryForLevel(index);
            GenerateGrid();
        }

        // A fresh grid has nothing selected, so this puts the button in its empty-word state.
        ValidateWord();
        UpdateHealthUI();

        // Reset Timer
        currentTimer = levelDuration;
        // The timer stays stopped here. Q&A starts it after the question is typed; Word Battle
        // starts it just below.
        isTimerRunning = false;
        played30Warning = false;
        played10Warning = false;
        if (warningSource != null) warningSource.Stop();
        if (attackButton) attackButton.interactable = true;
        if (scrambleButton) scrambleButton.interactable = true;

        UpdatePotionUI();
        UpdateStatus(currentStage.levelName + " Start!", 1f);
        if (currentGameMode == GameMode.QuestionAnswer)
        {
            // Start the delay sequence
            StartCoroutine(ShowQAPanelAfterDelay(2f));
        }
        else
        {
            isTimerRunning = true;
        }
        Debug.Log($"✅ === LEVEL {index} LOADED ===");
    }
    // --- GAME FLOW ---

    public void LevelComplete()
    {
        // currentLevelIndex is static, so the increment survives the scene reload. BeginLevelLogic
        // then sets it again from the saved map node id.
        currentLevelIndex++;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void ShowDefeat()
    {
        defeatPanel.SetActive(true);
        waitingForRetryInput = true;
        // Freezes deltaTime-driven movement and WaitForSeconds. Update still polls Enter, and
        // RetryLevel restores the time scale.
        Time.timeScale = 0f;
    }

    void RetryLevel()
    {
        // Every running sequence is stopped first, so no attack, move or fade coroutine keeps
        // acting on the reloaded level.
        StopAllCoroutines();
        Time.timeScale = 1f;
        waitingForRetryInput = false;
        isAnimating = false;
        isTimerRunning = false;

        isWinSequenceStarted = false;

        if (defeatPanel) defeatPanel.SetActive(false);

        playerCurrentHP = playerMaxHP;
        if (playerAnimator)
        {
            // Rebind plus Update(0) returns the animator to its default state, undoing the Die
            // trigger.
            playerAnimator.Rebind();
            playerAnimator.Update(0f);
        }

        if (currentStage.enemyAnimator)
        {
            currentStage.enemyAnimator.Rebind();
            currentStage.enemyAnimator.Update(0f);
        }

        LoadLevel(currentLevelIndex);
    }


    /// <summary>
    /// Runs once per level. It kills the enemy, and in Q&amp;A mode shows the artifact and waits
    /// for it to be dismissed. Then it awards and saves 100 coins, submits the score, and either
    /// finishes the chapter or walks to the next level.
    /// </summary>
    IEnumerator WinLevelSequence()
    {
        // Several paths can start this (killing blow, poison tick, last Q&A answer); only the
        // first one proceeds.
        if (isWinSequenceStarted) yield break;

        // Lock it
        isWinSequenceStarted = true;

        isAnimating = true;
        UpdatePotionUI();
        isTimerRunning = false;
        // Explicitly stop the timer sound when the timer itself is stopped.
        if (warningSource != null) warningSource.Stop();

        Debug.Log("🏆 WIN LEVEL SEQUENCE STARTED");

        if (currentStage.enemyAnimator) currentStage.enemyAnimator.SetTrigger("Die");
        // Waits for the Die animation before hiding the enemy.
        yield return new WaitForSeconds(deathDuration);
        if (currentStage.enemyTransform)
        {
            Collider2D col = currentStage.enemyTransform.GetComponent<Collider2D>();
            if (col) col.enabled = false;
            currentStage.enemyTransform.gameObject.SetActive(false);
        }

        // SHOW ARTIFACT PANEL
        if (currentGameMode == GameMode.QuestionAnswer)
        {
            if (currentLevelIndex < levelDetails.Length)
            {
                LevelInfo info = levelDetails[currentLevelIndex];

                // Check if there is an artifact configured for this level
                if (info != null && info.artifactImage != null && artifactPanel != null)
                {
                    // 1. Turn off the Q&A Panel (Timer UI remains visible)
                    if (qaPanel != null) qaPanel.SetActive(false);

                    // 2. Populate the Artifact UI
                    if (artifactNameText != null) artifactNameText.text = info.artifactName;
                    if (artifactImageDisplay != null) artifactImageDisplay.sprite = info.artifactImage;
                    if (artifactDescriptionText != null) artifactDescriptionText.text = info.artifactDescription;

                    // 3. Turn on the Artifact Panel
                    artifactPanel.SetActive(true);

                    // 4. Play ARTIFACT SFX
                    if (artifactSFX != null) PlaySFX(artifactSFX);

                    // --- FADE IN LOGIC ---
                    CanvasGroup cg = artifactPanel.GetComponent<CanvasGroup>();
                    // The panel needs a CanvasGroup to fade; one is added on first use.
                    if (cg == null) cg = artifactPanel.AddComponent<CanvasGroup>();

                    // Start Invisible
                    cg.alpha = 0f;

                    float fadeDuration = 0.5f; // Adjust speed here
                    float elapsed = 0f;
                    while (elapsed < fadeDuration)
                    {
                        elapsed += Time.deltaTime;
                        cg.alpha = Mathf.Lerp(0f, 1f, elapsed / fadeDuration);
                        yield return null;
                    }
                    cg.alpha = 1f;
                    // -------------------------

                    // 5. Wait for player to click/press Enter to close
                    waitingForArtifactInput = true;
                    // Cleared by OnArtifactOkayClicked, from its button or from Enter in Update.
                    yield return new WaitWhile(() => waitingForArtifactInput);
                }
            }
        }

        // Saved under "Coin", the same key LoadShopData reads.
        coins += 100;
        PlayerPrefs.SetInt("Coin", coins);
        PlayerPrefs.Save();
        UpdateCoinUI();
        UpdateStatus("+100 Coins!", 2f);

        // 1. GET DATA (Use formatted strings)
        string playerName = PlayerPrefs.GetString("CurrentPlayerName", "Adventurer");
        // Whole seconds, truncated; 125.7 s becomes "125s".
        string formattedSeconds = Mathf.FloorToInt(totalChapterSeconds).ToString() + "s";


        // 2. SAVE TIME ONLY (So you can check it later)
        PlayerPrefs.SetString("LastChapterTime", formattedSeconds);
        PlayerPrefs.Save();

        // 3. SUBMIT GLOBALLY
        if (LeaderboardManager.Instance != null)
        {
            // Submits the running coin total, not only this level's 100.
            LeaderboardManager.Instance.AddScore(playerName, coins, formattedSeconds);
        }

        yield return new WaitForSeconds(1f);

        string currentLevelId = ProgressionManager.I.save.currentMapNodeId;
        // True for the last entry in levels; with 3 levels, index 2 is final.
        bool isFinalLevelInScene = (currentLevelIndex + 1) >= levels.Count;

        if (isFinalLevelInScene)
        {
            // All game levels complete — just mark & unlock
            HandleFinalLevel(currentLevelId);
        }
        else
        {
            // Game level complete — walking to next spot
            string nextLevel = ProgressionManager.I.GetNextLevel(currentLevelId);

           

            // mark done & unlock progression
            HandleNextLevel(currentLevelId, nextLevel);

            // walk animation
            yield return StartCoroutine(TransitionToNextLevel());
        }


        // On the final level, isAnimating clears while the victory panel waits for Enter.
        isAnimating = false;
        UpdatePotionUI();
    }

    /// <summary>
    /// Player death: plays the Die animation and holds the message. It then rebuilds the level
    /// behind the defeat panel and waits for Enter to retry.
    /// </summary>
    IEnumerator LoseLevelSequence()
    {
        isAnimating = true;
        UpdatePotionUI();
        // Stop timer sound immediately upon defeat start.
        if (warningSource != null) warningSource.Stop();
        if (playerAnimator) playerAnimator.SetTrigger("Die");
        PlaySFX(loseSFX);
        yield return new WaitForSeconds(deathDuration);
        // Duration 0 keeps the message up until another status replaces it.
        UpdateStatus("DEFEAT! Try again.", 0f);
        yield return new WaitForSeconds(3f);
        playerCurrentHP = playerMaxHP;
        // The level is rebuilt before ShowDefeat freezes time. RetryLevel loads it again on Enter.
        LoadLevel(currentLevelIndex);  // Reload fully resets dictionary too
        ShowDefeat();
        isAnimating = false;
        UpdatePotionUI();
    }

    /// <summary>
    /// Walks the player back to the current stage's start point, then across to the next stage's
    /// start point. It then reconnects the camera and loads the next level.
    /// </summary>
    IEnumerator TransitionToNextLevel()
    {
        isAnimating = true;
        UpdatePotionUI();
        isTimerRunning = false;

        Rigidbody2D rb = playerTransform.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            // Kinematic during the walk and set back to Dynamic on arrival. Velocity is zeroed so
            // no leftover motion carries over.
            rb.bodyType = RigidbodyType2D.Kinematic;
        }

        // Detached so the camera does not follow until the player arrives.
        if (virtualCamera != null) virtualCamera.Follow = null;

        // 1. Walk to portal of current level
        if (playerTransform && currentStage.playerStartPos)
        {
            if (playerAnimator) playerAnimator.SetBool("IsWalking", true);
            yield return StartCoroutine(MoveToPosition(playerTransform, currentStage.playerStartPos.position, moveDuration));
            if (playerAnimator) playerAnimator.SetBool("IsWalking", false);
        }

        // 2. Transition to Next Level
        currentLevelIndex++;

        // Stops without loading anything when levels has no further entry.
        if (currentLevelIndex >= levels.Count)
        {
            Debug.LogError("❌ Level index out of range!");
            isAnimating = false;
            UpdatePotionUI();
            yield break; // Stop to prevent crash
        }

        LevelStage nextStage = levels[currentLevelIndex];

        // 3. Walk to portal of next level
        if (playerTransform && nextStage.playerStartPos)
        {
            if (playerAnimator) playerAnimator.SetBool("IsWalking", true);
            // Uses levelTransitionDuration rather than moveDuration, so the walk between areas can
            // take longer.
            yield return StartCoroutine(MoveToPosition(playerTransform, nextStage.playerStartPos.position, levelTransitionDuration));
            if (playerAnimator) playerAnimator.SetBool("IsWalking", false);
        }

        // 4. Reconnect camera
        if (virtualCamera != null) virtualCamera.Follow = playerTransform;

        if (rb != null) rb.bodyType = RigidbodyType2D.Dynamic;

        LoadLevel(currentLevelIndex);
        isAnimating = false;
        UpdatePotionUI();
    }
   
/// <summary>
/// Types content into textUI one character at a time, replacing what was there. Null or empty
/// content just clears the text.
/// </summary>
IEnumerator TypeText(TextMeshProUGUI textUI, string content)
{
    if (textUI == null) yield break;

    textUI.text = ""; // Clear previous text

    // Check for null/empty content to prevent infinite loop
    if (string.IsNullOrEmpty(content)) yield break; 

    // Loop through each character and append it to the existing text
    foreach (char letter in content)
    {
        textUI.text += letter.ToString(); 
        yield return new WaitForSeconds(typingSpeed);
    }
}

/// <summary>
/// Waits for 'delay' seconds, Updates UI (Clears text), and THEN starts the timer.
/// </summary>
IEnumerator ShowQAPanelAfterDelay(float delay)
{
    // 1. IMMEDIATELY CLEAR TEXT: This ensures the previous text is gone
    // instantly when the panel starts coming back.
    if (questionText != null) questionText.text = "";
    // Cleared before the delay so old text never shows when the panel reopens.
    if (explanationText != null) explanationText.text = "";

    // Wait for the animation to finish (panel is hidden)
    yield return new WaitForSeconds(delay);

    // Turn panel back ON
    if (qaPanel != null) qaPanel.SetActive(true);

    // TRIGGER: Use "Open"
    if (qaPanelAnimator != null) qaPanelAnimator.SetTrigger("Open");

    // 2. Wait for the open animation to finish (approx 0.5s) before typing
    yield return new WaitForSeconds(0.5f);

    // 3. Type Question
    if (questionText != null)
    {
        // Typing time is not charged to the countdown, which starts only after both texts finish.
        yield return StartCoroutine(TypeText(questionText, currentQuestionData.question));
    }

    // 4. Type Explanation
    if (explanationText != null)
    {
        yield return StartCoroutine(TypeText(explanationText, currentQuestionData.explanation));
        isExplanationAlreadyTyped = true; // Flag that explanation is visible
    }

    // 5. Start the Timer/Gameplay
    isTimerRunning = true;
}

    /// <summary>
    /// The pool holds letters with the frequency they have in the source words. CAT and CAR give C,
    /// A, T, C, A, R, so C and A each come up 2 times in 6. An empty pool, e.g. from a missing
    /// dictionary file, yields 'A'.
    /// </summary>
    char GetRandomLetter() => dynamicLetterPool.Count > 0 ? dynamicLetterPool[Random.Range(0, dynamicLetterPool.Count)] : 'A';

    /// <summary>
    /// Destroys and respawns the whole grid and clears the selection and hint state. Q&amp;A places
    /// the answer's letters first; Word Battle places 2 or 3 unused dictionary words. The rest is
    /// filled from the letter pool, and the bag is shuffled.
    /// </summary>
    void GenerateGrid()
    {
        ResetHintSystem();
        // Clear the tile list so we don't have stale references
        allTiles.Clear();

        // Destroyed objects remain as children until the frame ends. The new tiles are added
        // alongside them in the meantime.
        foreach (Transform child in gridContainer) Destroy(child.gameObject);
        foreach (Transform child in spellSlotContainer) Destroy(child.gameObject);
        selectedTiles.Clear();

        int totalTiles = gridWidth * gridHeight;
        List<char> tileLetters = new List<char>();

        // LOGIC BRANCH: Determine tile letters based on mode

        if (currentGameMode == GameMode.QuestionAnswer)
        {
            // IN Q&A MODE: Force tiles to match the Answer for the current question
            Debug.Log($"Generating Q&A Grid for answer: {currentAnswer}");

            // 1. Add characters from the answer
            string answerUpper = currentAnswer.ToUpper();
            foreach (char c in answerUpper)
            {
                // An answer longer than gridWidth * gridHeight is cut off at the grid size.
                if (tileLetters.Count < totalTiles) tileLetters.Add(c);
            }

            // 2. Fill extra slots with randomness
            while (tileLetters.Count < totalTiles)
            {
                tileLetters.Add(GetRandomLetter());
            }
        }
        else
        {
            // LIMIT ANCHOR WORDS TO 2-3 TO PREVENT GRID CONSUMPTION
            int guaranteedWordsCount = Random.Range(2, 4);
            currentGridWords.Clear(); // Reset tracking for the new grid

            // Only words that fit the grid and have not been used this round can be anchors.
            List<string> potentialAnchors = validWordsList
                .Where(w => w.Length <= totalTiles && !usedWordsRound.Contains(w))
                .ToList();

            if (potentialAnchors.Count == 0)
            {
                // Once every fitting word has been used, the round resets and all of them become
                // available again.
                usedWordsRound.Clear();
                potentialAnchors = validWordsList.Where(w => w.Length <= totalTiles).ToList();
            }

            List<string> shuffledAnchors = potentialAnchors.OrderBy(x => Random.value).ToList();
            int anchorIndex = 0;

            // 1. Force 2/3 Words (or fewer if list is short)
            for (int i = 0; i < guaranteedWordsCount && anchorIndex < shuffledAnchors.Count; i++)
            {
                string word = shuffledAnchors[anchorIndex];
                currentGridWords.Add(word);
                foreach (char c in word)
                {
                    // Letters past totalTiles are dropped. On a 4x4 grid, anchors of 7, 6 and 5
                    // letters leave room for only 3 letters of the third.
                    if (tileLetters.Count < totalTiles) tileLetters.Add(c);
                }
                anchorIndex++;
            }
        }

        // --- 2. FILL REMAINING SLOTS (RANDOM) ---
        while (tileLetters.Count < totalTiles)
        {
            tileLetters.Add(GetRandomLetter());
        }

        // --- 3. SHUFFLE THE BAG ---
        for (int i = 0; i < tileLetters.Count; i++)
        {
            // Fisher–Yates shuffle: swapping with a random index from i to the end gives every
            // order the same chance.
            int r = Random.Range(i, tileLetters.Count);
            (tileLetters[i], tileLetters[r]) = (tileLetters[r], tileLetters[i]);
        }

        // --- 4. SPAWN ---
        foreach (char letter in tileLetters)
        {
            GameObject tileObj = Instantiate(tilePrefab, gridContainer);
            TileController tileScript = tileObj.GetComponent<TileController>();
            tileScript.Setup(letter, this);
        }
    }

    /// <summary>
    /// Rebuilds currentWord from the selection and sets the attack button's text and state. Call it
    /// after any change to the selection, timer or animation state that should show on the button.
    /// </summary>
    void ValidateWord()
    {
        currentWord = "";
        foreach (var tile in selectedTiles) currentWord += tile.MyLetter;
        bool isValid;
        bool isAlreadyUsed = false; // Reset

        if (currentGameMode == GameMode.QuestionAnswer)
        {
            // Q&A ignores the dictionary; only the exact answer counts.
            isValid = currentWord.ToUpper() == currentAnswer.ToUpper();
        }
        else
        {
            // In Word Battle, WE NOW CHECK FOR REPETITION.
            isValid = validWords.Contains(currentWord) && !usedWordsRound.Contains(currentWord);

            // This flag is used only to show the "Already Used!" message
            isAlreadyUsed = validWords.Contains(currentWord) && usedWordsRound.Contains(currentWord);
        }
        // Checked first so an empty selection disables the button without showing "Invalid Word".
        if (string.IsNullOrEmpty(currentWord))
        {
            attackButton.interactable = false;
        }
        else if (isValid && isTimerRunning && !isAnimating)
        {
            // A valid word counts only while the timer runs and nothing animates; otherwise it
            // falls through to the messages below.
            PlayWordLengthSound(selectedTiles.Count);
            // Classic Battle: Visual feedback is good
            if (currentGameMode == GameMode.WordBattle)
            {
                UnderlineHint(currentWord);
            }

            int dmg = CalculateDamage(currentWord);
            // Shows the damage as it would be dealt now, Manobo Might bonus included.
            attackBtnText.text = $"ATTACK! ({dmg} DMG)";
            attackButton.interactable = true;
        }
        else if (isAlreadyUsed) // Show message specifically for the repeat error
        {
            attackBtnText.text = "Already Used!";
            attackButton.interactable = false;
        }
        else
        {
            attackBtnText.text = "Invalid Word";
            attackButton.interactable = false;
        }
    }
   
    // --- DYNAMIC LETTER POOL GENERATOR ---
    void InitializeDictionaryForLevel(int levelIndex)
    {
        // Loads the level's dictionary: one word per line, trimmed and uppercased. Every letter of
        // every word goes into the letter pool. With no LevelInfo or no file, the lists stay
        // empty.
        validWords.Clear();
        validWordsList.Clear();
        dynamicLetterPool.Clear();

        if (levelIndex >= levelDetails.Length) return;

        TextAsset txt = levelDetails[levelIndex].dictionaryFile;
        if (txt == null) { Debug.LogError("Dictionary file missing for level " + levelIndex); return; }

        // RemoveEmptyEntries also drops the blank entry between \r and \n in Windows line endings.
        string[] wordsInFile = txt.text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string w in wordsInFile)
        {
            string cleanWord = w.Trim().ToUpper();
            if (string.IsNullOrEmpty(cleanWord)) continue;

            // The HashSet serves lookups; the list keeps order and duplicates for random picks.
            validWords.Add(cleanWord);
            validWordsList.Add(cleanWord);

            foreach (char c in cleanWord)
            {
                dynamicLetterPool.Add(c);
            }
        }
    }

    // --- DAMAGE CALCULATION ---
    int CalculateDamage(string word)
    {
        // With damagePerLetter 5, CAT scores 3 + 1 + 1 = 5 points, so 25 damage. With Manobo
        // Might, its 3 letters add 30%: floor(25 * 1.3) = 32.
        int totalScorePoints = 0;
        string upperWord = word.ToUpper();

        // 1. Sum up the Letter Scores
        foreach (char letter in upperWord)
        {
            if (letterScores.ContainsKey(letter))
                totalScorePoints += letterScores[letter];
            else
                totalScorePoints += 1; // Default for unknown symbols
        }

        // 2. Calculate Base Damage.
        int calculatedDamage = totalScorePoints * damagePerLetter;

        // 3. BONUS LOGIC
        if (isManoboMightActive)
        {
            // 10% per letter, capped at 60%
            float statBonus = 1f + Mathf.Min((word.Length * 0.1f), 0.6f);

            // Apply the capped bonus multiplier and use Floor for rounding
            calculatedDamage = Mathf.FloorToInt(calculatedDamage * statBonus);
        }

        return calculatedDamage;
    }

    /// <summary>
    /// Moves one tile between grid and spell slot. In Q&amp;A mode, placing the first letter closes
    /// the question panel and removing the last reopens it. Ignored while paused or animating.
    /// </summary>
    public void HandleTileClick(TileController tile)
    {
        Debug.Log($"Clicked Tile: {tile.MyLetter}. Is In Slot? {tile.isInSpellSlot}");

        // 1. Block clicks if paused or busy
        if (isPaused || isAnimating)
        {
            Debug.Log("Click blocked by Pause or Animation");
            return;
        }

        if (!tile.isInSpellSlot)
        {
            // --- SELECTION ---
            Debug.Log("Moving to Spell Slot");
            tile.transform.SetParent(spellSlotContainer);
            selectedTiles.Add(tile);
            tile.isInSpellSlot = true;
            tile.backgroundImage.color = Color.yellow; // Visual marker

            // Q&A LOGIC: Hide the panel when the first letter is placed
            if (currentGameMode == GameMode.QuestionAnswer && selectedTiles.Count == 1)
            {
                // Close is triggered only if the panel is still showing.
                if (qaPanelAnimator != null && qaPanel != null && qaPanel.activeSelf)
                {
                    qaPanelAnimator.SetTrigger("Close");

                    // Delay the deactivation by 0.5 seconds (match the close animation time)
                    StartCoroutine(HideQAPanelCoroutine(0.5f));
                }
            }
        }
        else
        {
            // --- UNSELECTION ---
            Debug.Log("Moving BACK to Grid");
            // A tile taken out of the slot goes to the end of the grid, not back to its old
            // position.
            tile.transform.SetParent(gridContainer);
            selectedTiles.Remove(tile);
            tile.isInSpellSlot = false;
            tile.backgroundImage.color = Color.white;

            // Show the panel again ONLY in Q&A Mode if all tiles are removed
            if (currentGameMode == GameMode.QuestionAnswer && selectedTiles.Count == 0)
            {
                if (qaPanelAnimator != null && qaPanel != null)
                {
                    // MUST BE ON IMMEDIATELY FOR THE ANIMATION TO PLAY
                    qaPanel.SetActive(true);
                    qaPanelAnimator.SetTrigger("Open");
                }
            }
        }
        PlaySFX(clickSFX);
        ValidateWord();
    }

    /// <summary>
    /// Deactivates the panel after the close animation. It does nothing if the player emptied the
    /// selection in the meantime and the panel reopened.
    /// </summary>
    IEnumerator HideQAPanelCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Ensure this only runs once and the panel is still open
        if (currentGameMode == GameMode.QuestionAnswer && selectedTiles.Count > 0 && qaPanel != null)
        {
            qaPanel.SetActive(false);
        }
    }

    /// <summary>
    /// After an attack, destroys the used tiles and spawns new ones for the gaps.
    /// </summary>
    void RefillGrid()
    {
        ResetHintSystem();
        foreach (var tile in selectedTiles) Destroy(tile.gameObject);
        selectedTiles.Clear();
        attackButton.interactable = false;
        attackBtnText.text = "Select Tiles";
        StartCoroutine(SpawnReplacements());
    }

    /// <summary>
    /// Returns a random unused word of at most maxLength letters, resetting the round once all
    /// fitting words are used. Returns null when no dictionary word fits at all.
    /// </summary>
    private string GetUnusedValidWord(int maxLength)
    {
        List<string> unusedWords = validWordsList
            .Where(w => w.Length <= maxLength && !usedWordsRound.Contains(w))
            .ToList();

        // 2. If we ran out of words, reset the round and start fresh
        if (unusedWords.Count == 0)
        {
            usedWordsRound.Clear();

            // Grab again from the SAME level dictionary (no re-init needed)
            unusedWords = validWordsList.Where(w => w.Length <= maxLength).ToList();
        }

        // 3. Return a random valid word
        if (unusedWords.Count == 0) return null; // Should rarely happen if dictionary is large

        return unusedWords[Random.Range(0, unusedWords.Count)];
    }


   /// <summary>
   /// Refills the grid up to gridWidth * gridHeight. The count covers only gridContainer, since
   /// selected tiles sit under spellSlotContainer.
   /// </summary>
   IEnumerator SpawnReplacements()
{
    yield return new WaitForEndOfFrame();
    int total = gridWidth * gridHeight;
    int current = gridContainer.childCount;
    // A 16-slot grid with 12 tiles left after a 4-letter word needs 4 new tiles.
    int needed = total - current;

    if (needed <= 0) yield break;

    List<char> charsToSpawn = new List<char>();

   // Q&A uses the answer's letters first, cut at the number of gaps.
   if (currentGameMode == GameMode.QuestionAnswer)
    {
        // IN Q&A MODE: Always pull from the current Answer
        foreach (char c in currentAnswer)
        {
            if (charsToSpawn.Count < needed) charsToSpawn.Add(c);
        }
    }
    else
    {
        // Word length is limited to the number of gaps, so the whole word fits.
        string guaranteedWord = GetUnusedValidWord(needed);

        // Debug: ensure validWordsList isn't empty
        if (validWordsList == null || validWordsList.Count == 0)
        {
            Debug.LogWarning("validWordsList is empty!");
        }

        // Fallback: if no unused word was found, use any word from validWordsList
        if (guaranteedWord == null && validWordsList.Count > 0)
        {
            Debug.Log("All dictionary words used — recycling.");
            // Reached only when no dictionary word fits the gaps. The word picked here may be
            // longer and is cut at needed.
            guaranteedWord = validWordsList[Random.Range(0, validWordsList.Count)];
        }

        if (!string.IsNullOrEmpty(guaranteedWord))
        {
            // track the word so hints can point to it
            currentGridWords.Add(guaranteedWord);
            foreach (char c in guaranteedWord)
            {
                if (charsToSpawn.Count < needed) charsToSpawn.Add(c);
            }
        }
    }

    // FILL REMAINING SLOTS
    while (charsToSpawn.Count < needed) charsToSpawn.Add(GetRandomLetter());

    // SHUFFLE
    for (int i = 0; i < charsToSpawn.Count; i++)
    {
        int r = Random.Range(i, charsToSpawn.Count);
        (charsToSpawn[i], charsToSpawn[r]) = (charsToSpawn[r], charsToSpawn[i]);
    }

    // INSTANTIATE
    foreach (char letter in charsToSpawn)
    {
        GameObject tileObj = Instantiate(tilePrefab, gridContainer);
        TileController tileScript = tileObj.GetComponent<TileController>();
        tileScript.Setup(letter, this);
    }
}
    // --- Q&A DATA PREPARATION ---
    void PrepareNextQuestionData()
    {
        // Takes the next question off remainingQuestions and rebuilds the letter pool from its
        // answer plus random A–Z letters. With no questions left, the current question stays as it
        // was.
        if (remainingQuestions == null || remainingQuestions.Count == 0)
        {
            Debug.Log("No more questions!");
            return;
        }

        // 1. Get the very next question from the pre-shuffled list
        currentQuestionData = remainingQuestions[0];
        remainingQuestions.RemoveAt(0); // Remove it so we don't use it immediately again

        // 2. Extract the clean data needed for the grid generation
        currentAnswer = currentQuestionData.answer.ToUpper();

        // 3. Populate the Global Letter Pool (used by GetRandomLetter)
        dynamicLetterPool.Clear();
        foreach (char c in currentAnswer) dynamicLetterPool.Add(c);

        // Add generic randomness letters for the filler slots
        string extraLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        int maxTiles = gridWidth * gridHeight;

        // Pads the pool to the grid size: NUMBER on a 4x4 grid gives 6 answer letters plus 10
        // random ones. Answers at least as long as the grid get no random letters.
        while (dynamicLetterPool.Count < maxTiles)
        {
            char randomChar = extraLetters[Random.Range(0, extraLetters.Length)];
            dynamicLetterPool.Add(randomChar);
        }

        // Shuffle the letter pool
        dynamicLetterPool = dynamicLetterPool.OrderBy(x => Random.value).ToList();

        Debug.Log($"Question Data Prepared: {currentQuestionData.question}");
    }

   /// <summary>
   /// The player's turn. Q&amp;A mode first reveals the answer as a green tile row plus the
   /// explanation. The turn then refills the grid, walks to the enemy, takes any poison
   /// self-damage, lands the hit, arms Lumad's poison and walks back. Finally Q&amp;A checks for a
   /// win or loads the next question, and the enemy gets its turn if alive.
   /// </summary>
   IEnumerator PlayerAttackSequence(string word, int damage)
{
    isAnimating = true;
    UpdatePotionUI();
    isTimerRunning = false;
    if (warningSource != null) warningSource.Stop();
    attackButton.interactable = false;

    // START: QUESTION & ANSWER REVEAL SEQUENCE
    if (currentGameMode == GameMode.QuestionAnswer)
    {
        // 1. BUILD THE ANSWER DISPLAY

        // 1.1 Create a row (The "Puzzle Strip") inside the container
        if (answerTileContainer != null)
        {
            GameObject wordRow = new GameObject("AnswerRow_" + word, typeof(RectTransform));
            // false keeps the row's local values instead of converting from world space.
            wordRow.transform.SetParent(answerTileContainer, false); // false = Keep local scale/pos

            // Generic HorizontalLayoutGroup
            // This works for both TMP tiles and Normal Unity Buttons
            HorizontalLayoutGroup hlg = wordRow.AddComponent<HorizontalLayoutGroup>();
            // Tiles keep their own size, so answerTileScale is what sizes them.
            hlg.childControlWidth = false;  // Let tiles use their own scale
            hlg.childControlHeight = false;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;
            hlg.spacing = answerLetterSpacing; // Standard Spacing
            hlg.childAlignment = TextAnchor.MiddleCenter;

            // Add fitter so the row centers itself in the panel
            ContentSizeFitter csf = wordRow.AddComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // 1.2 Spawn Letters INSIDE this Row
            foreach (char c in word)
            {
                GameObject newTile = Instantiate(tilePrefab, wordRow.transform);
                // THIS LINE CONTROLS THE SIZE
                newTile.transform.localScale = new Vector3(answerTileScale, answerTileScale, 1f);

                TileController tc = newTile.GetComponent<TileController>();
                tc.Setup(c, this);

                // Disable clicks on the Answer Panel
                Button btn = newTile.GetComponent<Button>();
                // Answer tiles are display only.
                if (btn != null) btn.interactable = false;

                // Color Green
                tc.backgroundImage.color = Color.green;

                // A 6-letter answer at 0.1 s per tile takes about 0.6 s to appear.
                yield return new WaitForSeconds(answerTileSpawnDelay);
            }
        }

        // 2. SHOW EXPLANATION
        if (explanationText != null)
        {
            explanationText.text = currentQuestionData.explanation;
            isExplanationAlreadyTyped = true;
        }

        // 3. WAIT FOR REVIEW
        yield return new WaitForSeconds(1.0f);
    }
    // END: QUESTION & ANSWER REVEAL SEQUENCE

    // 4. GENERATE TILES, PLAYER ATTACK, RETURN ENEMY/PLAYER
    RefillGrid();
    // RefillGrid above runs before the walk, so replacement tiles spawn while the attack plays.
    if (playerTransform && currentStage.enemyTransform && playerAnimator)
    {
        PlayerToFront();
        playerAnimator.SetBool("IsWalking", true);
        Vector3 target = currentStage.playerAttackPos.position;
        yield return StartCoroutine(MoveToPosition(playerTransform, target, moveDuration));
        playerAnimator.SetBool("IsWalking", false);
        yield return new WaitForSeconds(0.1f);
    }

    // Poison hurts before the attack, so it can kill the player and end the turn without hitting
    // the enemy.
    if (isPlayerPoisoned)
    {
        int selfDamage = 15;
        playerCurrentHP -= selfDamage;
        UpdateHealthUI();
        UpdateStatus($"Poison hurt you for {selfDamage} HP!", 2f);
        if (playerAnimator) playerAnimator.SetTrigger("Hit");
        if (activePlayerPoisonVFX != null)
        {
            Destroy(activePlayerPoisonVFX);
            activePlayerPoisonVFX = null;
        }
        isPlayerPoisoned = false;
        if (playerCurrentHP <= 0)
        {
            playerCurrentHP = 0;
            StartCoroutine(LoseLevelSequence());
            yield break;
        }
        yield return new WaitForSeconds(1f);
    }

    // THE ATTACK
    if (playerAnimator) playerAnimator.SetTrigger("Attack");
    yield return new WaitForSeconds(attackHitDelay);
    PlaySFX(attackSFX);

    // Starts WinLevelSequence and sets isLevelOver if this hit kills the enemy.
    EnemyTakeDamage(damage);
    // Play sound based on damage magnitude
    PlayDamageHitSound(damage);
    UpdateStatus($"Player used {word}!", 2f);

    // The player walks back only if the enemy survived; after a kill the player stays at the
    // attack position.
    if (enemyCurrentHP > 0)
    {
        yield return new WaitForSeconds(attackHoldDuration);
        if (playerTransform && currentStage.playerStartPos)
        {
            playerAnimator.SetBool("IsWalking", true);
            yield return StartCoroutine(MoveToPosition(playerTransform, currentStage.playerStartPos.position, moveDuration));
            playerAnimator.SetBool("IsWalking", false);
        }
        yield return new WaitForSeconds(0.5f);
    }

    // The poison takes effect after the hit that delivered it. Its 10 damage comes at the end of
    // the enemy's next turn.
    if (isLumadPoisonActive)
    {
        isLumadPoisonActive = false;
        isEnemyPoisoned = true;
        if (vfxPoisonPrefab != null && currentStage.enemyTransform != null)
        {
            activePoisonVFX = Instantiate(vfxPoisonPrefab, currentStage.enemyTransform.position, Quaternion.identity);
            activePoisonVFX.transform.SetParent(currentStage.enemyTransform);
            activePoisonVFX.transform.localPosition = new Vector3(0f, 0f, -1f);
            activePoisonVFX.transform.localScale = Vector3.one;
        }
        UpdateStatus("Enemy is INFECTED!", 1.5f);
    }

    yield return new WaitForSeconds(attackHoldDuration);

    // Cleared before the outcome checks below; EnemyAttackSequence sets it again.
    isAnimating = false;
    UpdatePotionUI();

    // Q&A / BATTLE LOGIC
    if (currentGameMode == GameMode.QuestionAnswer)
    {
        // Counts correct answers only; timeouts and scrambles do not count.
        questionsAnswered++;

        // Wait after attack before processing outcome
        yield return new WaitForSeconds(1f);

        // The attack may already have killed the enemy, in which case WinLevelSequence is running.
        if (isLevelOver) yield break; // Safety check

        // THE CRITICAL LEVEL END CONDITION
        if (questionsAnswered >= questionsPerLevel)
        {
            // Set so the enemy turn below is skipped and further damage is ignored.
            isLevelOver = true;
            StartCoroutine(WinLevelSequence());
            yield break; // DO NOT CALL ENEMY ATTACK HERE
        }

        // If level is NOT over, proceed to next question
        isExplanationAlreadyTyped = false;

        // Prepare the next question data from the queue
        PrepareNextQuestionData();

        // Generate the new grid (checks for Q&A mode using the new data)
        GenerateGrid();

        // Reset tile selection and UI
        selectedTiles.Clear();
        // The new grid has an empty selection, so this resets the button.
        ValidateWord();
    }

    // 6. AFTER PLAYER TURN -> ENEMY TAKES ITS TURN (ONLY IF LEVEL NOT OVER)
    if (enemyCurrentHP > 0 && !isLevelOver)
    {
        yield return new WaitForSeconds(0.5f);
        // In Q&A mode the enemy turn then shows the question already loaded above.
        StartCoroutine(EnemyAttackSequence());
    }
}
    /// <summary>
    /// Damage over time: 5 ticks one second apart, each 3% of the enemy's max HP, stopping early
    /// when the level ends. 200 max HP gives 6 per tick, 30 in total.
    /// </summary>
    IEnumerator ApplyPoisonDamage()
    {
        UpdateStatus("Lumad's Wrath! Enemy is Poisoned.", 2f);
        int ticks = 5;
        int damagePerTick = Mathf.RoundToInt(currentStage.enemyMaxHP * 0.03f); // 3% of MAX HP

        for (int i = 0; i < ticks; i++)
        {
            // SAFETY CHECK: Stop immediately if enemy died or level is over
            if (isLevelOver)
            {
                break;
            }
            EnemyTakeDamage(damagePerTick);
            yield return new WaitForSeconds(1f);
        }
    }

    // --- TRIGGER FOR WILD SHOT ---
    public void TriggerRangeAttack()
    {
        // The projectile appears later, when the animation calls SpawnProjectile.
        if (playerAnimator != null) playerAnimator.SetTrigger("RangeAttack");
    }

    // --- BRIDGE TO BOW (Called by Animation Event) ---
    public void SpawnProjectile()
    {
        // Create the arrow prefab at the fire point
        if (projectilePrefab != null && firePoint != null)
        {
            Instantiate(projectilePrefab, firePoint.position, Quaternion.identity);
        }
        Debug.Log("BANG! Event fired!");
    }
    /// <summary>
    /// The enemy's turn. It closes an open Q&amp;A panel, walks to the player and deals damage with
    /// any Frostbite or Diwata reduction, and may poison the player on level index 2. It then walks
    /// back, retypes the current question in Q&amp;A mode, restarts the timer, and applies a
    /// pending poison tick to the enemy.
    /// </summary>
    IEnumerator EnemyAttackSequence()
    {
     isAnimating = true;
UpdatePotionUI();
        // CHECK FOR OPEN Q&A PANEL AND CLOSE IT
        // This block ensures the Q&A panel smoothly closes when the question timer runs out.
        if (currentGameMode == GameMode.QuestionAnswer && qaPanel != null && qaPanel.activeSelf)
        {
            // Trigger the close animation
            if (qaPanelAnimator != null) qaPanelAnimator.SetTrigger("Close");

            // Hide Text immediately
            if (questionText != null) questionText.text = "";
            if (explanationText != null) explanationText.text = "";

            // Wait for the closing animation (0.5s) before starting the battle sequence
            yield return new WaitForSeconds(0.5f);

            // Hide the panel entirely
            qaPanel.SetActive(false);
        }

        // 1. ENEMY MOVES
        if (currentStage.enemyTransform && playerTransform && currentStage.enemyAnimator)
        {
            EnemyToFront();
            currentStage.enemyAnimator.SetBool("IsWalking", true);
            Vector3 target = currentStage.enemyAttackPos.position;
            yield return StartCoroutine(MoveToPosition(currentStage.enemyTransform, target, moveDuration));
            currentStage.enemyAnimator.SetBool("IsWalking", false);
            yield return new WaitForSeconds(1f);
        }

        // THE ATTACK
        if (currentStage.enemyAnimator) currentStage.enemyAnimator.SetTrigger("Attack");
        // --- PLAY ENEMY ATTACK SOUND ---
        AudioClip soundToPlay = enemyAttackSFX; // Default generic sound

        // Check if a specific sound is assigned in the Level List
        if (currentLevelIndex < levelDetails.Length)
        {
            // A level-specific clip overrides the generic enemy attack sound.
            if (levelDetails[currentLevelIndex].specificAttackSound != null)
            {
                soundToPlay = levelDetails[currentLevelIndex].specificAttackSound;
            }
        }

        PlaySFX(soundToPlay);
        // ------------------------------------
        yield return new WaitForSeconds(attackHitDelay);

        // The int overload excludes the upper bound, hence the +1; min 5 and max 10 give 5 to 10
        // inclusive.
        int originalDmg = Random.Range(currentStage.enemyMinDamage, currentStage.enemyMaxDamage + 1);
        int finalDmg = originalDmg;
        string message = "";

        // 2. CALCULATE DAMAGE
        if (isFrostbiteActive)
        {
            // Mathf.RoundToInt rounds .5 to the even number, so 9 becomes 4 and 7 becomes 4.
            finalDmg = Mathf.RoundToInt(originalDmg * 0.5f);
            message = $"<color=#00FFFF>Frostbite Blocked! ({originalDmg} >> {finalDmg} Dmg)</color>";
            // Frostbite covers one enemy attack and takes priority over Diwata when both are set.
            isFrostbiteActive = false;
        }
        else if (isDiwataDebuffActive)
        {
            // A flat reduction floored at 0: 9 becomes 6 and 2 becomes 0. This flag is not cleared
            // here.
            finalDmg -= 3;
            if (finalDmg < 0) finalDmg = 0;
            message = $"<color=#ffd700>Diwata Weakened! ({originalDmg} >> {finalDmg} Dmg)</color>";
        }
        else
        {
            message = $"Enemy hit you for {finalDmg} damage!";
        }

        playerCurrentHP -= finalDmg;
        // --- INFECTION LOGIC ---
        // If we are on level index 2 and NOT already poisoned
        if (currentLevelIndex == 2 && !isPlayerPoisoned)
        {
            // 50% chance to trigger the poison curse
            if (Random.value > 0.5f)
            {
                // Level index 2 is the third entry in levels. Random.value > 0.5 gives about even
                // odds per enemy hit, and an already poisoned player is not rolled again.
                isPlayerPoisoned = true;
                UpdateStatus("<color=purple>BOSS INFECTED YOU!</color>", 2f);

                // Spawn Player VFX
                if (vfxPoisonPrefab != null && playerTransform != null)
                {
                    activePlayerPoisonVFX = Instantiate(vfxPoisonPrefab, playerTransform.position, Quaternion.identity);
                    activePlayerPoisonVFX.transform.SetParent(playerTransform);
                    activePlayerPoisonVFX.transform.localPosition = new Vector3(0f, 0f, -1f);
                }
            }
        }

        // HP never displays below 0.
        if (playerCurrentHP < 0) playerCurrentHP = 0;
        if (playerCurrentHP > 0 && playerAnimator) playerAnimator.SetTrigger("Hit");
        UpdateStatus(message, 1f);
        UpdateHealthUI();

        // Both sprites return to backOrder once the hit lands.
        ResetSorting();

        if (playerCurrentHP <= 0)
        {
            StartCoroutine(LoseLevelSequence());
            yield break;
        }

        yield return new WaitForSeconds(attackHoldDuration);

        // 3. ENEMY RETURNS
        if (currentStage.enemyTransform && currentStage.enemyStartPos)
        {
            if (currentStage.enemyAnimator) currentStage.enemyAnimator.SetBool("IsWalking", true);
            yield return StartCoroutine(MoveToPosition(currentStage.enemyTransform, currentStage.enemyStartPos.position, moveDuration));
            if (currentStage.enemyAnimator) currentStage.enemyAnimator.SetBool("IsWalking", false);
        }

        // 4. SHOW SAME QUESTION (Q&A SPECIFIC RESET STEP)
        if (currentGameMode == GameMode.QuestionAnswer)
        {
            // A. GUARANTEE CLEAR TEXT IMMEDIATELY
            if (questionText != null) questionText.text = "";
            if (explanationText != null) explanationText.text = "";

            // B. Turn panel back ON (Blank)
            if (qaPanel != null) qaPanel.SetActive(true);

            // C. TRIGGER THE OPENING ANIMATION
            if (qaPanelAnimator != null) qaPanelAnimator.SetTrigger("Open");

            // D. Wait for animation to render (panel moves from invisible to visible)
            yield return new WaitForSeconds(0.5f);

            // E. Type Question
            if (questionText != null)
            {
                // After a timeout or scramble this is the same question; after a correct answer it
                // is already the next one.
                yield return StartCoroutine(TypeText(questionText, currentQuestionData.question));
            }

            // F. Type Explanation
            if (explanationText != null)
            {
                yield return StartCoroutine(TypeText(explanationText, currentQuestionData.explanation));
                isExplanationAlreadyTyped = true;
            }
        }

        // 5. START THE TIMER
        isTimerRunning = true;
        // Each enemy turn gives the player a full levelDuration again.
        currentTimer = levelDuration;
        played30Warning = false;  // Reset warning flag
        played10Warning = false;  // Reset warning flag
        if (warningSource != null) warningSource.Stop();
        ResetSorting();

        // POISON TICK
        if (isEnemyPoisoned)
        {
            // A fixed 10 damage, dealt once, after the timer has already restarted.
            int poisonDmg = 10;
            enemyCurrentHP -= poisonDmg;
            UpdateHealthUI();
            UpdateStatus($"Poison Logic! Enemy took {poisonDmg} damage.", 2f);
            if (currentStage.enemyAnimator) currentStage.enemyAnimator.SetTrigger("Hit");
            if (activePoisonVFX != null)
            {
                Destroy(activePoisonVFX);
                activePoisonVFX = null;
            }

            isEnemyPoisoned = false;

            // The poison tick can win the level during the enemy's own turn.
            if (enemyCurrentHP <= 0)
            {
                enemyCurrentHP = 0;
                StartCoroutine(WinLevelSequence());
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }

        isAnimating = false;
        UpdatePotionUI();
    }

    /// <summary>
    /// Applies damage and starts WinLevelSequence when HP reaches 0. Ignored once the level is
    /// over, so a second killing hit cannot start a second win.
    /// </summary>
    void EnemyTakeDamage(int amount)
    {
        if (isLevelOver) return;

        enemyCurrentHP -= amount;

        if (enemyCurrentHP <= 0)
        {
            enemyCurrentHP = 0;
            isLevelOver = true; // THE FLAG IS SET HERE
            StartCoroutine(WinLevelSequence());
        }
        else
        {
            // ENEMY HIT ANIMATION
            if (currentStage.enemyAnimator != null)
            {
                Debug.Log($"✅ [COMBAT] Triggering 'Hit' animation on {currentStage.enemyAnimator.gameObject.name}");
                currentStage.enemyAnimator.SetTrigger("Hit");
            }
            else
            {
                Debug.LogWarning($"⚠️ [WARNING] Enemy Animator is NULL for level {currentStage.levelId}! Cannot play Hit animation.");
            }
        }
        UpdateHealthUI();
    }

    /// <summary>
    /// The attacker draws in front of the other sprite while it moves over.
    /// </summary>
    void PlayerToFront()
    {
        if (playerRenderer && currentStage.enemyRenderer)
        {
            playerRenderer.sortingOrder = frontOrder;
            currentStage.enemyRenderer.sortingOrder = backOrder;
        }
    }

    void EnemyToFront()
    {
        if (playerRenderer && currentStage.enemyRenderer)
        {
            currentStage.enemyRenderer.sortingOrder = frontOrder;
            playerRenderer.sortingOrder = backOrder;
        }
    }

    void ResetSorting()
    {
        if (playerRenderer && currentStage.enemyRenderer)
        {
            // Both end on backOrder, so neither is forced in front.
            playerRenderer.sortingOrder = backOrder;
            currentStage.enemyRenderer.sortingOrder = backOrder;
        }
    }

    void ShowTooltip(string text)
    {
        if (descriptionPanel)
        {
            descriptionPanel.SetActive(true);
            if (descriptionText) descriptionText.text = text;
        }
    }

    void HideTooltip()
    {
        if (descriptionPanel) descriptionPanel.SetActive(false);
    }

    void LoadPlayerName()
    {
        if (playerNameText) playerNameText.text = PlayerPrefs.GetString("CurrentPlayerName", "Adventurer");
    }

    void LoadShopData()
    {
        coins = PlayerPrefs.GetInt("Coin", 0);
        UpdateCoinUI();
        LoadPotions();
    }

    /// <summary>
    /// Updates the status bar.
    /// If duration > 0, it waits X seconds and then fades the text out.
    /// </summary>
    void UpdateStatus(string msg, float duration = 0f)
    {
        // Stops any earlier fade so an older timer cannot fade out this new message.
        if (statusLogText != null)
        {
            // 1. Set Text & Default Opaque
            statusLogText.text = msg;
            statusLogText.alpha = 1f;

            if (statusFadeCoroutine != null) StopCoroutine(statusFadeCoroutine);

            // 2. Handle Timer
            if (duration > 0f)
            {
                // There IS a time limit, so we start the fade timer.
                // If duration is 0, we skip this, and the text stays visible forever.
                statusFadeCoroutine = StartCoroutine(FadeStatusText(duration));
            }
        }
    }

    /// <summary>
    /// Hides the option and help panels, then wires buttons, sliders and potion tooltips. Called
    /// once from Start; a second call would add every listener again.
    /// </summary>
    void SetupUIListeners()
    {
        if (optionsPanel) optionsPanel.SetActive(false);
        if (descriptionPanel) descriptionPanel.SetActive(false);
        if (helpPanel) helpPanel.SetActive(false);
        if (closeHelpButton) closeHelpButton.onClick.AddListener(CloseHelpPanel);

        if (musicSource && musicSlider)
        {
            // The value is set before the listener is added, so this does not call SetMusicVolume.
            musicSlider.value = musicSource.volume;
            musicSlider.onValueChanged.AddListener(SetMusicVolume);
        }

        if (sfxSource && sfxSlider)
        {
            sfxSlider.value = sfxSource.volume;
            sfxSlider.onValueChanged.AddListener(SetSFXVolume);
        }

        if (optionsBackButton) optionsBackButton.onClick.AddListener(CloseOptions);
        if (quitYesButton) quitYesButton.onClick.AddListener(ConfirmQuitGame);
        if (quitNoButton) quitNoButton.onClick.AddListener(CloseQuitConfirmation);

        // Potion Buttons
        if (btnManobo) btnManobo.onClick.AddListener(UseManobo);
        if (btnBanwas) btnBanwas.onClick.AddListener(UseBanwas);
        if (btnFrostbite) btnFrostbite.onClick.AddListener(UseFrostbite);
        if (btnLumad) btnLumad.onClick.AddListener(UseLumad);
        if (btnDiwata) btnDiwata.onClick.AddListener(UseDiwata);

        // The Manobo button heals (Banwa's Blessing) and the Banwas button grants Manobo Might;
        // the tooltips follow UseManobo and UseBanwas.
        SetupTooltip(btnManobo, "Banwa’s Blessing :\nAutomatically restores 70% of you HP. “Banwa” means community or homeland, symbolizing collective healing energy.");
        SetupTooltip(btnBanwas, "Manobo Might :\nFor every additional letter, the damage of you power-up increases. The Manobo Might provide a damage enhancement of up to 60%, honoring the Manobo tribe, reflecting native strength and spiritual energy.");
        SetupTooltip(btnFrostbite, "Frostbite Elixir :\nFreezes your opponent, causing their next attack to deal reduced damage. Inspired by the cool, refreshing spirit of Agusan del Sur’s Highlands climates.");
        SetupTooltip(btnLumad, "Lumad’s Wrath :\nPoisons your opponent, dealing 3% damage per second for 5 seconds. Paying homage to the Lumad people, whose connection to the land gives the poison a spiritual edge.");
        SetupTooltip(btnDiwata, "Diwata’S Bind :\nDebuffs the enemy, reducing their effectiveness with each spell they use. Inspired by the mystical Diwata spirits in Agusan del Sur folklore, known for their control over supernatural forces.");
    }

    // --- HELP SYSTEM ---

    // Helper to setup hover logic easily

    void SetupTooltip(Button btn, string description)
    {
        // Adds PointerEnter and PointerExit entries that show and hide the shared description
        // panel. Each call appends new entries to the button's EventTrigger.
        if (btn == null) return;

        // Get existing trigger or add new one
        EventTrigger trigger = btn.gameObject.GetComponent<EventTrigger>();
        if (trigger == null) trigger = btn.gameObject.AddComponent<EventTrigger>();

        // Hover Enter
        EventTrigger.Entry entryEnter = new EventTrigger.Entry();
        entryEnter.eventID = EventTriggerType.PointerEnter;

        entryEnter.callback.AddListener((data) => { ShowTooltip(description); });

        trigger.triggers.Add(entryEnter);

        // Hover Exit
        EventTrigger.Entry entryExit = new EventTrigger.Entry();
        entryExit.eventID = EventTriggerType.PointerExit;

        entryExit.callback.AddListener((data) => { HideTooltip(); });

        trigger.triggers.Add(entryExit);
    }

    public void OpenHelpPanel()
    {
        if (helpPanel) helpPanel.SetActive(true);

        // Close pause menu if open
        if (pauseMenuPanel) pauseMenuPanel.SetActive(false);

        // SET PAUSED STATE HERE (Locks the game)
        isPaused = true;
        // timeScale 0 stops deltaTime and WaitForSeconds but not AudioSource playback, so each
        // source is paused by hand.
        Time.timeScale = 0f; // Freezes the game

        // Pause Audio
        if (musicSource) musicSource.Pause();
        if (sfxSource) sfxSource.Pause();
        if (wordAudioSource) wordAudioSource.Pause();
        if (hintAudioSource) hintAudioSource.Pause();
        if (warningSource) warningSource.Pause();
        if (storyAudioSource) storyAudioSource.Pause();
    }

    public void CloseHelpPanel()
    {
        // OpenHelpPanel hid the pause menu, so closing help resumes play instead of returning to
        // that menu.
        if (helpPanel) helpPanel.SetActive(false);

        // UNSET PAUSED STATE HERE (Unlocks the game)
        isPaused = false;
        Time.timeScale = 1f;

        // Resume Audio
        if (musicSource) musicSource.UnPause();
        if (sfxSource) sfxSource.UnPause();
        if (wordAudioSource) wordAudioSource.UnPause();
        if (hintAudioSource) hintAudioSource.UnPause();
        if (warningSource) warningSource.UnPause();
        if (storyAudioSource) storyAudioSource.UnPause();
    }

    /// <summary>
    /// Clamped at the maximum: 50 HP plus 70 at max 100 gives 100.
    /// </summary>
    void HealPlayer(int amount) { playerCurrentHP += amount; if (playerCurrentHP > playerMaxHP) playerCurrentHP = playerMaxHP; UpdateHealthUI(); }

   // --- POTION LOGIC ---
    void LoadPotions()
    {
        // The same PlayerPrefs keys that the Use methods write back.
        qtyManobo = PlayerPrefs.GetInt("Manobo", 0);
        qtyBanwas = PlayerPrefs.GetInt("Banwas", 0);
        qtyFrostbite = PlayerPrefs.GetInt("Frostbite", 0);
        qtyLumad = PlayerPrefs.GetInt("Lumad", 0);
        qtyDiwata = PlayerPrefs.GetInt("Diwata", 0);
        UpdatePotionUI();
    }
    /// <summary>
    /// Refreshes potion counts and buttons. Every button is disabled while isAnimating, and the
    /// Manobo heal also needs HP below max.
    /// </summary>
    void UpdatePotionUI()
    {
        // 1. UPDATE TEXT
        if (txtManoboCount) txtManoboCount.text = qtyManobo.ToString();
        if (txtBanwasCount) txtBanwasCount.text = qtyBanwas.ToString();
        if (txtFrostbiteCount) txtFrostbiteCount.text = qtyFrostbite.ToString();
        if (txtLumadCount) txtLumadCount.text = qtyLumad.ToString();
        if (txtDiwataCount) txtDiwataCount.text = qtyDiwata.ToString();

        // 2. UPDATE BUTTON INTERACTION
        if (btnManobo)
        {
            // Specific Rule: Can only heal if you actually got hurt (HP < Max) AND have potions
            btnManobo.interactable = (qtyManobo > 0 && !isAnimating && playerCurrentHP < playerMaxHP);
            // Must follow the interactable assignment, since SetPotionTransparency reads it.
            SetPotionTransparency(btnManobo, qtyManobo);
        }
        if (btnBanwas)
        {
            btnBanwas.interactable = (qtyBanwas > 0 && !isAnimating);
            SetPotionTransparency(btnBanwas, qtyBanwas);
        }
        if (btnFrostbite)
        {
            btnFrostbite.interactable = (qtyFrostbite > 0 && !isAnimating);
            SetPotionTransparency(btnFrostbite, qtyFrostbite);
        }
        if (btnLumad)
        {
            btnLumad.interactable = (qtyLumad > 0 && !isAnimating);
            SetPotionTransparency(btnLumad, qtyLumad);
        }
        if (btnDiwata)
        {
            btnDiwata.interactable = (qtyDiwata > 0 && !isAnimating);
            SetPotionTransparency(btnDiwata, qtyDiwata);
        }
    }

    // Helper to set 35% vs 100% opacity
    void SetPotionTransparency(Button btn, int qty)
    {
        if (btn == null) return;

        // Get the Image component (the background of the button)
        Image img = btn.GetComponent<Image>();
        if (img == null) return;

        // Clone the current color so we don't break the original color tint
        Color c = img.color;

        // Logic: If 0 Qty OR Button is Non-Interactable -> 35% Alpha
        if (qty <= 0 || !btn.interactable)
        {
            // A button that has stock but is locked during an animation also shows at 35%.
            c.a = 0.35f;
        }
        else
        {
            c.a = 1f;    // 100% Opaque (Solid)
        }

        img.color = c;
    }

    /// <summary>
    /// Heals 70% of max HP, rounded, so 100 max gives 70. Does nothing at full HP, so no potion is
    /// spent.
    /// </summary>
    public void UseManobo()
    {
        // Check Interactable (Animating/HP) 
        if (!isAnimating && qtyManobo > 0 && playerCurrentHP < playerMaxHP)
        {
            qtyManobo--;
            // The new stock reaches disk at the next PlayerPrefs.Save or on quit.
            PlayerPrefs.SetInt("Manobo", qtyManobo);

            SpawnVFX(vfxHealPrefab, playerTransform);
            // Use Mathf.RoundToInt for precise whole number healing (70% of 100 = 70)
            int healAmount = Mathf.RoundToInt(playerMaxHP * 0.7f);
            HealPlayer(healAmount);
            PlaySFX(potionSFX);

            UpdateStatus($"Banwa's Blessing! +{healAmount} HP", 2f);
            UpdatePotionUI();
        }
    }

    /// <summary>
    /// Arms Manobo Might for the next attack only. OnAttackButtonPressed clears it once damage is
    /// computed, and LoadLevel clears an unused one.
    /// </summary>
    public void UseBanwas()
    {
        if (!isAnimating && qtyBanwas > 0)
        {
            // 1. Consume Potion
            qtyBanwas--;
            PlayerPrefs.SetInt("Banwas", qtyBanwas);

            // 2. Activate Buff
            isManoboMightActive = true;

            // 3. Play Effects
            SpawnVFX(vfxStrengthPrefab, playerTransform);
            PlaySFX(potionSFX);

            // 4. Update UI
            UpdateStatus("Manobo Might Active! Next attack boosted!", 2f);
            UpdatePotionUI();
        }
    }

    /// <summary>
    /// Arms Lumad's poison on the weapon. Nothing happens until the next attack lands; the enemy
    /// then takes 10 at the end of its turn.
    /// </summary>
    public void UseLumad()
    {
        // Check Enemy Object
        if (!isAnimating && qtyLumad > 0 && currentStage.enemyTransform != null)
        {
            qtyLumad--;
            PlayerPrefs.SetInt("Lumad", qtyLumad);

            // ONLY Activate Logic. NO Immediate Damage.
            isLumadPoisonActive = true;

            PlaySFX(potionSFX);
            UpdateStatus("Weapon Poisoned! Attack to apply.", 1.5f);

            UpdatePotionUI();
        }
    }

    // --- CLEANSE LOGIC ---
    public void UseDiwata()
    {
        // The potion is spent even when the player is not poisoned.
        if (!isAnimating && qtyDiwata > 0)
        {
            qtyDiwata--;
            PlayerPrefs.SetInt("Diwata", qtyDiwata);

            // Check if player is ACTUALLY poisoned
            if (isPlayerPoisoned)
            {
                isPlayerPoisoned = false;

                // USE THE PERSISTENT VARIABLE
                if (activePlayerPoisonVFX != null)
                {
                    Destroy(activePlayerPoisonVFX);
                    activePlayerPoisonVFX = null; // Clear it
                }

                SpawnVFX(vfxDebuffPrefab, playerTransform);
                PlaySFX(potionSFX);
                UpdateStatus("<color=#00ff00>CLEANSED! Poison removed.</color>", 2f);
            }
            else
            {
                SpawnVFX(vfxDebuffPrefab, playerTransform);
                UpdateStatus("Nothing to cure!", 1.5f);
            }

            UpdatePotionUI();
        }
    }

    /// <summary>
    /// Halves the next enemy attack only; see EnemyAttackSequence.
    /// </summary>
    public void UseFrostbite()
    {
        if (!isAnimating && qtyFrostbite > 0)
        {
            qtyFrostbite--;
            PlayerPrefs.SetInt("Frostbite", qtyFrostbite);
            isFrostbiteActive = true;
            SpawnVFX(vfxFreezePrefab, currentStage.enemyTransform);
            PlaySFX(potionSFX);
            UpdateStatus("Frostbite! Enemy damage reduced next turn.", 2f);
            UpdatePotionUI();
        }
    }

    // Generic potion helper
    void PotionEffect(ref int qty, string name, int val, bool isDamage)
    {
        // Spends one from qty, saves it under the key name, and heals or damages by val. When
        // healing at full HP or damaging with no enemy, it returns without spending.
        if (qty > 0)
        {
            // Don't waste a potion when it would have no effect
            if (!isDamage && playerCurrentHP >= playerMaxHP) return;
            if (isDamage && currentStage.enemyTransform == null) return;

            qty--;
            PlayerPrefs.SetInt(name, qty);

            if (isDamage) { EnemyTakeDamage(val); UpdateStatus($"Used {name}! {val} Damage", 2f); }
            else { HealPlayer(val); UpdateStatus($"Used {name}! +{val} HP", 2f); }

            UpdatePotionUI();
        }
    }
   
    void UpdateCoinUI()
    {
        if (coinText) coinText.text = coins.ToString();
    }

   /// <summary>
   /// Sliders expect 0..1, so 35 of 100 HP sets 0.35. Potions are refreshed too, because the heal
   /// button depends on HP.
   /// </summary>
   void UpdateHealthUI()
{
    // 1. Player Health Logic
    if (playerHealthSlider) playerHealthSlider.value = (float)playerCurrentHP / playerMaxHP;
    if (playerHealthText) playerHealthText.text = $"{playerCurrentHP}/{playerMaxHP}";

    // 2. Safe Enemy Health Check
    if (enemyHealthSlider && currentStage != null)
    {
        enemyHealthSlider.value = (float)enemyCurrentHP / currentStage.enemyMaxHP;

        if (enemyHealthText) enemyHealthText.text = $"{enemyCurrentHP}/{currentStage.enemyMaxHP}";
    }
    

   
    UpdatePotionUI();
}
    /// <summary>
    /// Scrambling costs the turn: a new grid, then the enemy attacks. Hint state is cleared even
    /// when the click is ignored.
    /// </summary>
    public void OnScrambleButtonClicked()
    {
        hintWord = "";
        hintLetterIndex = 0;
        if (isPaused || !isTimerRunning || isAnimating) return;
        if (warningSource != null) warningSource.Stop();
        isTimerRunning = false;
        GenerateGrid();
        StartCoroutine(EnemyAttackSequence());
    }

    /// <summary>
    /// Rechecks the selection itself instead of relying on the button state, then locks the word
    /// and starts the player's turn. Q&amp;A compares trimmed, uppercased strings.
    /// </summary>
    public void OnAttackButtonPressed()
    {
        if (isAnimating || !isTimerRunning) return;

        // 1. Get the current word string
        string currentWord = "";
        foreach (var tile in selectedTiles) currentWord += tile.MyLetter;

        bool isValid;

        // 2. Check validity
        if (currentGameMode == GameMode.QuestionAnswer)
        {
            isValid = currentWord.Trim().ToUpper() == currentAnswer.Trim().ToUpper();
        }
        else
        {
            // Word Battle: Must be valid AND not used
            isValid = validWords.Contains(currentWord) && !usedWordsRound.Contains(currentWord);
        }

        // 3. EXECUTE ATTACK
        if (isValid)
        {
            // --- WORD BATTLE LOGIC: LOCK THE WORD ---
            if (currentGameMode == GameMode.WordBattle)
            {
                // A. Mark word as used IMMEDIATELY (Prevents repeats)
                usedWordsRound.Add(currentWord);

                // Remove the word from the list so the hint system doesn't show it again.
                currentGridWords.RemoveAll(w => w == currentWord);

                // B. Reset Hint System (Since the user did the work themselves)
                hintWord = "";
                hintLetterIndex = 0;
            }
            // -------------------------

            // 4. Execute the Attack (Removes tiles & Deals Damage)
            pendingWord = currentWord;
            pendingDamage = CalculateDamage(currentWord);
            // The damage is already stored in pendingDamage, so clearing the buff here does not
            // lower this attack.
            isManoboMightActive = false; // The boost is spent on this attack
            StartCoroutine(PlayerAttackSequence(currentWord, pendingDamage));
        }
    }

    public void OpenOptions()
    {
        if (optionsPanel) optionsPanel.SetActive(true);
        if (pauseMenuPanel) pauseMenuPanel.SetActive(false);
    }

    /// <summary>
    /// Moves linearly over duration, keeping the object's own z. The last loop step stops short of
    /// the end, so the final assignment snaps to it. A duration of 0 or less moves instantly.
    /// </summary>
    public IEnumerator MoveToPosition(Transform objectToMove, Vector3 endPosition, float duration)
    {
        Vector3 startPosition = objectToMove.position;
        endPosition.z = startPosition.z; // Keep Z layer consistent

        float elapsed = 0;
        while (elapsed < duration)
        {
            objectToMove.position = Vector3.Lerp(startPosition, endPosition, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        objectToMove.position = endPosition;
    }
    // Updates the enemy UI based on level index
    void UpdateEnemyUI(int levelIndex)
    {
        // Beyond levelDetails, the previous enemy's info stays on screen.
        if (levelIndex >= levelDetails.Length) return;

        LevelInfo info = levelDetails[levelIndex];

        // Update Name
        enemyNameText.text = info.enemyName;
        enemyDescriptionText.text = info.enemyDescription;
        // Update Image
        if (info.typeIcon != null)
        {
            enemyTypeImage.sprite = info.typeIcon;
            enemyTypeImage.gameObject.SetActive(true);
        }
        else
        {
            enemyTypeImage.gameObject.SetActive(false);
        }

        // Update Ability
        if (enemyAbilityText) enemyAbilityText.text = info.abilityType;
    }

    // Closes the artifact panel and unlocks the game
    public void OnArtifactOkayClicked()
    {
        if (artifactPanel != null) artifactPanel.SetActive(false);
        waitingForArtifactInput = false;
    }
    // Link this to the "Press Enter" Button specifically
    public void OnPressEnterButtonClicked()
    {
        // Same as Enter during the ending story: stop narration and blinking, then show the
        // certificate.
        if (waitingForEndingStoryInput)
        {
            if (storyAudioSource != null) storyAudioSource.Stop();
            if (blinkCoroutine != null) StopCoroutine(blinkCoroutine);
            ShowCertificate();
        }
    }

    // Call this when player clicks "Done" button on Certificate
    public void OnCertificateDoneClicked()
{
    // 1. TELL THE MAP TO SHOW THE GAME COMPLETE SCROLL
    PlayerPrefs.SetInt("ShowGameCompleteScroll", 1);
    // Saved before the scene change so the flag is on disk when MapScene loads.
    PlayerPrefs.Save();

    // 2. Return to Map
    ProceedToMap();
}

    void ProceedToMap()
    {
        // timeScale is global and survives scene loads, so it is reset before leaving.
        Time.timeScale = 1f;
        // Reset all flags
        waitingForNextChapterInput = false;
        waitingForEndingStoryInput = false;
        waitingForCertificateInput = false;

        // Complete level in ProgressionManager
        if (levelEndManager != null)
        {
            levelEndManager.CompleteLevel();
        }

        SceneManager.LoadScene("MapScene");
    }
    /// <summary>
    /// Chapter end: marks the level done and unlocks the next chapter's first level (nothing after
    /// Chapter 5). It then saves, opens the leaderboard, shows the victory panel and waits for
    /// Enter.
    /// </summary>
    void HandleFinalLevel(string currentLevelId)
    {
        PlaySFX(winSFX);
        Debug.Log("🏆 FINAL LEVEL - CHAPTER COMPLETE");

        ProgressionManager.I.MarkCompleted(currentLevelId);

        if (currentLevelId.StartsWith("Chapter1"))
            ProgressionManager.I.UnlockLevel("Chapter2_Level1");
        else if (currentLevelId.StartsWith("Chapter2"))
            ProgressionManager.I.UnlockLevel("Chapter3_Level1");
        else if (currentLevelId.StartsWith("Chapter3"))
            ProgressionManager.I.UnlockLevel("Chapter4_Level1");
        else if (currentLevelId.StartsWith("Chapter4"))
            ProgressionManager.I.UnlockLevel("Chapter5_Level1");

        ProgressionManager.I.SaveProgress();

        // 1. OPEN THE LEADERBOARD
        if (LeaderboardManager.Instance != null)
        {
            LeaderboardManager.Instance.OpenLeaderboard();
        }

        // 2. Show victory panel for THIS chapter
        if (victoryPanel != null)
        {
            if (victoryTitleText != null)
            {
                victoryTitleText.text = "Chapter Completed!";
            }
            victoryPanel.SetActive(true);
            waitingForNextChapterInput = true;
        }
    }

    void ShowEndingStory()
    {
        StartCoroutine(EndingStoryCoroutine());
    }

    /// <summary>
    /// Fades out the victory panel, fades in the ending story and plays its narration. When the
    /// narration ends it shows a blinking press-enter button. Enter at any point skips to the
    /// certificate.
    /// </summary>
    IEnumerator EndingStoryCoroutine()
    {
        waitingForNextChapterInput = false;
        waitingForEndingStoryInput = true;

        if (musicSource != null) musicSource.Stop();

        // Fade out victory panel
        if (victoryPanel != null && victoryPanel.activeSelf)
        {
            CanvasGroup cg = victoryPanel.GetComponent<CanvasGroup>();
            if (cg == null) cg = victoryPanel.AddComponent<CanvasGroup>();

            float fadeOutDuration = 1f;
            float elapsed = 0f;
            while (elapsed < fadeOutDuration)
            {
                elapsed += Time.deltaTime;
                cg.alpha = Mathf.Lerp(1f, 0f, elapsed / fadeOutDuration);
                yield return null;
            }
            victoryPanel.SetActive(false);
            // Alpha is restored so the panel is fully visible the next time it is activated.
            cg.alpha = 1f;
        }

        yield return new WaitForSeconds(0.5f);

        // Show ending story panel
        if (endingStoryPanel != null)
        {
            endingStoryPanel.SetActive(true);
            if (pressEnterButton != null) pressEnterButton.SetActive(false);

            CanvasGroup endingCg = endingStoryPanel.GetComponent<CanvasGroup>();
            if (endingCg == null) endingCg = endingStoryPanel.AddComponent<CanvasGroup>();

            endingCg.alpha = 0f;
            float fadeInDuration = 1f;
            float fadeInElapsed = 0f;

            while (fadeInElapsed < fadeInDuration)
            {
                fadeInElapsed += Time.deltaTime;
                endingCg.alpha = Mathf.Lerp(0f, 1f, fadeInElapsed / fadeInDuration);
                yield return null;
            }

            // Play audio
            if (storyAudioSource != null && endingStoryAudio != null)
            {
                storyAudioSource.clip = endingStoryAudio;
                storyAudioSource.Play();

                // Also ends when Enter stops the source early.
                while (storyAudioSource.isPlaying)
                {
                    yield return null;
                }
            }

            // Show button
            if (pressEnterButton != null && endingStoryPanel.activeSelf && waitingForEndingStoryInput)
            {
                // The flag check keeps the button hidden if the player has already skipped to the
                // certificate.
                pressEnterButton.SetActive(true);
                blinkCoroutine = StartCoroutine(BlinkButtonCoroutine(pressEnterButton));
            }
        }
        else
        {
            ProceedToMap();
        }
    }

    /// <summary>
    /// Toggles between invisible and visible every 0.5 s until stopped through blinkCoroutine.
    /// </summary>
    IEnumerator BlinkButtonCoroutine(GameObject buttonObj)
    {
        CanvasGroup cg = buttonObj.GetComponent<CanvasGroup>();
        if (cg == null) cg = buttonObj.AddComponent<CanvasGroup>();

        while (true)
        {
            cg.alpha = (cg.alpha > 0f) ? 0f : 1f;
            yield return new WaitForSeconds(0.5f);
        }
    }

    // Show certificate
    void ShowCertificate()
    {
        // Cleared first so Update stops routing Enter here.
        waitingForEndingStoryInput = false;

        if (endingStoryPanel) endingStoryPanel.SetActive(false);

        if (certificatePanel != null)
        {
            certificatePanel.SetActive(true);
            if (certificateSFX != null) PlaySFX(certificateSFX);
            if (certificateNameText != null)
            {
                certificateNameText.text = PlayerPrefs.GetString("CurrentPlayerName", "Adventurer");
            }

            // Uses the current culture's month names.
            if (certificateDateText != null)
            {
                // Set current date
                certificateDateText.text = System.DateTime.Now.ToString("MMMM dd, yyyy");
            }

            // From here Enter goes to OnCertificateDoneClicked and P saves a screenshot.
            waitingForCertificateInput = true;
        }
        else
        {
            ProceedToMap();
        }
    }
    public void PrintCertificate()
    {
        // Start the Screenshot Coroutine
        StartCoroutine(CaptureAndSaveCertificate());
    }

    IEnumerator CaptureAndSaveCertificate()
    {
        yield return new WaitForEndOfFrame();

        // Use Date+Time for a unique file name
        string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        // The name has one-second resolution, so two captures in the same second share a name and
        // the later one replaces the earlier.
        string fileName = "Certificate_" + timestamp + ".png";

        // A bare file name, not a path under persistentDataPath.
        ScreenCapture.CaptureScreenshot(fileName);

        Debug.Log("Certificate saved as " + fileName);
        UpdateStatus("Certificate Saved to Game Folder!", 3f);
    }
    /// <summary>
    /// Records progress after a mid-chapter win. currentMapNodeId changes here so that
    /// BeginLevelLogic resolves the new level after any reload.
    /// </summary>
    void HandleNextLevel(string currentLevelId, string nextLevel)
    {
        Debug.Log("➡ Moving to next level");
        UpdateStatus("Moving to next area...", 2f);

        ProgressionManager.I.MarkCompleted(currentLevelId);
        ProgressionManager.I.UnlockLevel(nextLevel);
        ProgressionManager.I.save.currentMapNodeId = nextLevel;
        ProgressionManager.I.SaveProgress();
    }
    public void TogglePause()
    {
        isPaused = !isPaused;
        if (pauseMenuPanel) pauseMenuPanel.SetActive(isPaused);
        // Audio is paused separately, because timeScale does not stop AudioSources.
        Time.timeScale = isPaused ? 0 : 1;
        if (isPaused)
        {
            if (musicSource) musicSource.Pause();
            if (sfxSource) sfxSource.Pause();
            if (wordAudioSource) wordAudioSource.Pause();
            if (hintAudioSource) hintAudioSource.Pause();
            
            if (warningSource) warningSource.Pause();
            if (storyAudioSource) storyAudioSource.Pause();
        }
        else
        {
            if (musicSource) musicSource.UnPause();
            if (sfxSource) sfxSource.UnPause();
            if (wordAudioSource) wordAudioSource.UnPause();
            if (hintAudioSource) hintAudioSource.UnPause();
           
            if (warningSource) warningSource.UnPause();
            if (storyAudioSource) storyAudioSource.UnPause();
        }
    }

    public void CloseOptions()
    {
        if (optionsPanel) optionsPanel.SetActive(false);
        if (pauseMenuPanel) pauseMenuPanel.SetActive(true);
    }

    public void ConfirmQuitGame()
    {
        Application.Quit();
    }

    public void OpenQuitConfirmation()
    {
        if (pauseMenuPanel) pauseMenuPanel.SetActive(false);
        if (quitConfirmationPanel) quitConfirmationPanel.SetActive(true);
    }

    public void CloseQuitConfirmation()
    {
        if (quitConfirmationPanel) quitConfirmationPanel.SetActive(false);
        if (pauseMenuPanel) pauseMenuPanel.SetActive(true);
    }

    /// <summary>
    /// Waits 3 s of scaled time, then hands off to LevelEndManager.
    /// </summary>
    IEnumerator DelayedMapSwitch()
    {
        yield return new WaitForSeconds(3f);
        if (levelEndManager != null)
        {
            levelEndManager.CompleteLevel(); // Tell Manager we are done
        }
        else
        {
            Debug.LogError("LevelEndManager is missing! Cannot return to Map.");
        }
    }

    /// <summary>
    /// Fills the hint slots with "hint=word" pairs from LevelInfo, or blanks them all in Q&amp;A
    /// mode. Also resets which words are underlined.
    /// </summary>
    private void UpdateHintsForLevel(int levelIndex)
    {
        if (currentGameMode == GameMode.QuestionAnswer)
        {
            // Clear all hint texts in Q&A mode
            for (int i = 0; i < hintTexts.Length; i++)
            {
                if (hintTexts[i] != null) hintTexts[i].text = "";
            }
            underlinedWords.Clear();
            return;
        }

        if (levelIndex >= levelDetails.Length) return;
        LevelInfo info = levelDetails[levelIndex];

        for (int i = 0; i < hintTexts.Length; i++)
        {
            if (hintTexts[i] == null) continue;

            // Always show the hint word pairs
            if (i < info.hintWords.Length && i < info.manoboWords.Length)
                hintTexts[i].text = info.hintWords[i] + "=" + info.manoboWords[i];
            else
                hintTexts[i].text = "";
        }

        underlinedWords.Clear();
    }

    /// <summary>
    /// Marks the pair whose manoboWords entry matches a validated word, in red and underlined, once
    /// per level. Words not in manoboWords change nothing.
    /// </summary>
    void UnderlineHint(string validatedWord)
    {
        validatedWord = validatedWord.ToUpper();
        if (underlinedWords.Contains(validatedWord)) return;

        LevelInfo info = levelDetails[currentLevelIndex];

        for (int i = 0; i < info.manoboWords.Length; i++)
        {
            if (info.manoboWords[i].ToUpper() == validatedWord)
            {
                if (i < hintTexts.Length && hintTexts[i] != null)
                {
                    hintTexts[i].text = "<color=#FF0000><u>" + info.hintWords[i] + "=" + info.manoboWords[i] + "</u></color>";
                    underlinedWords.Add(validatedWord);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Each call glows the next letter of one word from currentGridWords. For CAT at 10 s
    /// intervals: C, then A, then T, then an empty tick that clears the word, then a new pick.
    /// </summary>
    void ShowNextHintLetter()
    {
        if (isAnimating || !isTimerRunning) return;

        // Clean up destroyed tiles
        allTiles.RemoveAll(tile => tile == null);

        // Words already attacked with are dropped, so hints only point at unused ones.
        currentGridWords.RemoveAll(w => usedWordsRound.Contains(w));

        if (currentGridWords.Count == 0 || allTiles.Count == 0) return;

        if (string.IsNullOrEmpty(hintWord))
        {
            hintWord = currentGridWords[Random.Range(0, currentGridWords.Count)];
            hintLetterIndex = 0;
        }

        if (hintLetterIndex >= hintWord.Length)
        {
            hintWord = "";
            hintLetterIndex = 0;
            return;
        }

        char letterToGlow = hintWord[hintLetterIndex];

        foreach (var tile in allTiles)
        {
            if (tile == null) continue;
            // Only the first matching grid tile glows, so a repeated letter lights the same tile
            // each time.
            if (tile.outline != null && !tile.isInSpellSlot && tile.MyLetter == letterToGlow)
            {
                tile.outline.enabled = true;
                StartCoroutine(GlowTile(tile, 1f));
                StartCoroutine(RemoveOutline(tile, 1f));
                hintAudioSource.PlayOneShot(hintSound);
                break;
            }
        }

        hintLetterIndex++;
    }
    /// <summary>
    /// Highlights the first letter of a random dictionary word, whether or not that word is on the
    /// grid.
    /// </summary>
    void HighlightHintTile()
    {
        if (validWordsList.Count == 0 || allTiles.Count == 0) return;

        // Pick a random word from the level's word list
        string targetWord = validWordsList[Random.Range(0, validWordsList.Count)];
        char letterToHighlight = targetWord[0]; // First letter

        foreach (var tile in allTiles)
        {
            if (!tile.isInSpellSlot && tile.MyLetter == letterToHighlight)
            {
                tile.outline.enabled = true;  // existing outline
                StartCoroutine(GlowTile(tile, 1f));
                StartCoroutine(RemoveOutline(tile, 1f));
                break;
            }
        }
    }
    IEnumerator ResetTileHighlight(TileController tile, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!tile.isInSpellSlot) tile.backgroundImage.color = Color.white;
    }
    /// <summary>
    /// Pulses between the tile's colour and cyan for duration seconds, then restores the colour
    /// unless the tile has been picked.
    /// </summary>
    IEnumerator GlowTile(TileController tile, float duration)
    {
        if (tile == null || tile.backgroundImage == null) yield break;

        float time = 0f;
        Color originalColor = tile.backgroundImage.color;
        Color glowColor = Color.cyan;

        while (time < duration)
        {
            // If tile is destroyed, exit immediately
            if (tile == null || tile.backgroundImage == null) yield break;

            // Time.time * 2 gives one full cyan-and-back cycle per second.
            float t = Mathf.PingPong(Time.time * 2f, 1f);
            tile.backgroundImage.color = Color.Lerp(originalColor, glowColor, t);

            time += Time.deltaTime;
            yield return null;
        }

        // Restore the color only if the tile is still on the grid
        if (tile != null && tile.backgroundImage != null && !tile.isInSpellSlot)
            tile.backgroundImage.color = originalColor;
    }

    /// <summary>
    /// The outline stays on if the tile was picked during the delay.
    /// </summary>
    IEnumerator RemoveOutline(TileController tile, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!tile.isInSpellSlot) tile.outline.enabled = false;
    }
    /// <summary>
    /// Runs with every new grid, so a hint never points at letters from the old one.
    /// </summary>
    private void ResetHintSystem()
    {
        hintTimer = 0f;
        hintWord = "";
        hintLetterIndex = 0;
    }

    // --- AUDIO FUNCTIONS ---
    public void SetMusicVolume(float value) { if (musicSource) musicSource.volume = value; }
    public void SetSFXVolume(float value) { if (sfxSource) sfxSource.volume = value; }

    public void PlaySFX(AudioClip clip)
    {
        // PlayOneShot lets clips overlap on one source.
        if (clip != null && sfxSource != null)
        {
            // Allows many sounds to play simultaneously
            sfxSource.PlayOneShot(clip);
        }
    }

    private void SpawnVFX(GameObject prefab, Transform target)
    {
        if (prefab != null && target != null)
        {
            GameObject vfx = Instantiate(prefab, target.position, Quaternion.identity);
            Destroy(vfx, 2f); // clean up
        }
    }

    /// <summary>
    /// 3 tiles, 4 tiles and 5 or more each have a clip; shorter words are silent.
    /// </summary>
    void PlayWordLengthSound(int tileCount)
    {
        // Check tile count and play the matching sound
        if (tileCount >= 5)
        {
            wordAudioSource.PlayOneShot(fivePlusTileSound);
        }
        else if (tileCount == 4)
        {
            wordAudioSource.PlayOneShot(fourTileSound);
        }
        else if (tileCount == 3)
        {
            wordAudioSource.PlayOneShot(threeTileSound);
        }
        // If the count is 1 or 2, nothing plays.
    }

    /// <summary>
    /// 30 and above is big, 15 to 29 medium, below 15 small; an empty list plays nothing. 25 damage
    /// picks from mediumHitSounds.
    /// </summary>
    void PlayDamageHitSound(int damage)
    {
        AudioClip clipToPlay = null;

        // Play a random sound from the correct list
        if (damage >= 30) // BIG Damage Check
        {
            if (bigHitSounds.Length > 0) clipToPlay = bigHitSounds[Random.Range(0, bigHitSounds.Length)];
        }
        else if (damage >= 15) // MEDIUM Damage Check
        {
            if (mediumHitSounds.Length > 0) clipToPlay = mediumHitSounds[Random.Range(0, mediumHitSounds.Length)];
        }
        else // SMALL Damage Check
        {
            if (smallHitSounds.Length > 0) clipToPlay = smallHitSounds[Random.Range(0, smallHitSounds.Length)];
        }

        // Play the chosen clip
        if (clipToPlay != null) PlaySFX(clipToPlay);
    }

    // SCORE SUBMISSION LOGIC
    void SaveScoreToLeaderboard()
    {
        // Sends name, coins and whole seconds to a LeaderboardManager if one is in the scene.
        // Otherwise it appends to leaderboard.json under persistentDataPath and keeps the 5
        // highest scores.
        string name = PlayerPrefs.GetString("CurrentPlayerName", "Adventurer");
        // The stored total is used; coins is only the default when the key is absent.
        int finalCoins = PlayerPrefs.GetInt("Coin", coins); // Grabs total coins from prefs
        string chapterTime = Mathf.FloorToInt(totalChapterSeconds).ToString() + "s";

        LeaderboardManager lbManager = FindFirstObjectByType<LeaderboardManager>();
        if (lbManager != null)
        {
            lbManager.AddScore(name, finalCoins, chapterTime);
        }
        else
        {
            // Manual Save (Safety fallback)
            string path = Application.persistentDataPath + "/leaderboard.json";
            PlayerData data;

            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                data = JsonUtility.FromJson<PlayerData>(json);
            }
            else
            {
                data = new PlayerData();
            }

            PlayerRecord newScore = new PlayerRecord(name, finalCoins, chapterTime);
            data.records.Add(newScore);
            // Sorted descending by score, so RemoveRange drops the lowest.
            data.records.Sort((a, b) => b.score.CompareTo(a.score));

            if (data.records.Count > 5) data.records.RemoveRange(5, data.records.Count - 5);

            string newJson = JsonUtility.ToJson(data, true);
            File.WriteAllText(path, newJson);
        }
    }
    // Called by Chapter Victory logic
    public void SubmitScore(int coinsEarned)
    {
        // Submits the given coins rather than the running total. Time is formatted as in
        // WinLevelSequence, 125.7 s as "125s".
        string playerName = PlayerPrefs.GetString("CurrentPlayerName", "Player");
        // Format time as "123s"
        string timeFinished = Mathf.FloorToInt(totalChapterSeconds).ToString() + "s";

        if (LeaderboardManager.Instance != null)
        {
            LeaderboardManager.Instance.AddScore(playerName, coinsEarned, timeFinished);
        }
    }

    // --- Handles waiting, fading, and clearing ---
    IEnumerator FadeStatusText(float delay)
    {
        // Started by UpdateStatus; a newer message stops it.
        yield return new WaitForSeconds(delay);

        // Fade out loop
        float fadeDuration = 1f; // Takes 1 second to become fully transparent
        float startAlpha = statusLogText.alpha;
        float elapsed = 0f;

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            // Lerp moves from Start(1.0) to End(0.0)
            statusLogText.alpha = Mathf.Lerp(startAlpha, 0f, elapsed / fadeDuration);
            yield return null;
        }

        // Ensure it is completely invisible and empty
        statusLogText.alpha = 0f;
        // The text is cleared as well, so a faded message cannot reappear at full alpha.
        statusLogText.text = "";
    }
}
