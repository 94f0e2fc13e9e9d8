/*
 * Draws an on-screen debug panel whose three buttons jump to level indexes 0, 1 and 2. Each jump
 * sets the static level index, moves the player and camera to that level's start marker, and then
 * hands off to GameManager.LoadLevel.
 */
using UnityEngine;
using Unity.Cinemachine;


public class DebugLevelLoader : MonoBehaviour
{


    [Header("Settings")]
    public bool showMenu = true;

    [Header("Setup")]
    public GameManager gameManager;
    public Transform playerTransform;
    public CinemachineCamera virtualCamera;

    void OnGUI()
    {
        if (!showMenu) return;

        // A 120 by 200 pixel area in the top-left corner.
        GUILayout.BeginArea(new Rect(10, 10, 120, 200));
        GUILayout.BeginVertical("box");

        GUILayout.Label("<b>DEBUG MENU</b>");

        // Test Level 1
        if (GUILayout.Button("Go to Level 1"))
        {
            JumpToLevel(0);
        }

        // Test Level 2
        if (GUILayout.Button("Go to Level 2"))
        {
            JumpToLevel(1);
        }

        // Test Level 3
        if (GUILayout.Button("Go to Level 3"))
        {
            JumpToLevel(2);
        }

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    void JumpToLevel(int levelIndex)
    {
        // Without a GameManager nothing happens, and the index is only checked against the top of
        // the list.
        if (gameManager == null) return;

        // SAFETY CHECK: Does this level exist in your list?
        if (levelIndex >= gameManager.levels.Count)
        {
            Debug.LogWarning("Level " + levelIndex + " does not exist yet!");
            return;
        }

        // 1. Override GameManager Index
        GameManager.currentLevelIndex = levelIndex;

        // 2. Move Player
        Transform startPos = gameManager.levels[levelIndex].playerStartPos;
        if (startPos != null && playerTransform != null)
        {
            playerTransform.position = startPos.position;
        }

        // 3. Fix Camera
        if (virtualCamera != null && startPos != null)
        {
            // Clearing Follow keeps the camera from pulling back toward its old target, and only x
            // is copied, so a camera at (3, 1, -10) with a start at (40, -2) ends at (40, 1, -10).
            virtualCamera.Follow = null;
            Vector3 camPos = virtualCamera.transform.position;
            camPos.x = startPos.position.x;
            virtualCamera.transform.position = camPos;
            // Setting this to false makes the camera snap to its new place rather than damp over
            // from the old one.
            virtualCamera.PreviousStateIsValid = false;
        }

        // 4. Run Setup
        gameManager.LoadLevel(levelIndex);
    }
}
