using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelEndManager : MonoBehaviour
{
    // Marks the current map node completed, saves, and returns to the map
    public void CompleteLevel()
    {
        ProgressionManager.I.MarkCompleted(ProgressionManager.I.save.currentMapNodeId);
        ProgressionManager.I.SaveProgress();
        SceneManager.LoadScene("MapScene");
    }
}
