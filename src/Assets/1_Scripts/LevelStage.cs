using UnityEngine;

/// <summary>
/// Serializable so each stage can be edited inline within GameManager.levels in the Inspector.
/// </summary>
[System.Serializable]
public class LevelStage
{
    public string levelId;    // e.g. "Level1_Easy"
    public string levelName = "Level 1";

    [Header("Enemy Setup")]
    public Transform enemyTransform; // Drag the enemy to set default
    public Animator enemyAnimator;   // Drag the enemy's Animator here
    [Header("Sorting Order Control")]
    public SpriteRenderer enemyRenderer; // Drag the enemy's sprite

    [Header("Position Markers")]
    public Transform playerStartPos;    // Where player starts
    public Transform playerAttackPos;   // Where player moves to fight
    public Transform enemyStartPos;     // Where enemy stands
    public Transform enemyAttackPos;    // Where enemy moves to fight

    [Header("Camera Settings")]
    public Collider2D levelConfiner;    // Drag the "LevelConfiner" Collider here

    /// <summary>
    /// Enemy stats for this stage. The defaults give 100 HP and damage between 5 and 15.
    /// </summary>
    public int enemyMaxHP = 100;
    public int enemyMinDamage = 5;
    public int enemyMaxDamage = 15;
}
