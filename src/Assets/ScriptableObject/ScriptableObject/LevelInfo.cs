using UnityEngine;

[System.Serializable]
public class LevelInfo
{
    public string enemyName;
    public Sprite typeIcon;

    // THIS MUST BE HERE FOR DICTIONARY FEATURE
    public string abilityType;

    // THIS MUST BE HERE FOR SOUND EFFECT FEATURE
    public AudioClip specificAttackSound;

    [TextArea]
    public string enemyDescription;

    [Header("Dictionary & Hint")]
    public TextAsset dictionaryFile;

    [Header("Artifact (For Q&A Levels)")]
    public string artifactName;
    public Sprite artifactImage;

    [TextArea]
    public string artifactDescription;

    /// <summary>
    /// Starting as empty arrays means readers get zero length rather than null when nothing is set.
    /// </summary>
    public string[] manoboWords = new string[0];
    public string[] hintWords = new string[0];
}
