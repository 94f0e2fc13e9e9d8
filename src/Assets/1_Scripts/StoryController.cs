using UnityEngine;

public class StoryController : MonoBehaviour
{
    [Header("Setup")]
    public GameManager gameManager;

    void Update()
    {
        // The chapter's story waits for Enter, then the level begins
        if (Input.GetKeyDown(KeyCode.Return))
        {
            gameManager.BeginLevelLogic();
            Destroy(gameObject);
        }
    }
}
