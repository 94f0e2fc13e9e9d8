/*
 * Loads the scene named "MenuPanel" when called, for example from a UI button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CancelButton : MonoBehaviour
{
    public void BackToMenu()
    {
        SceneManager.LoadScene("MenuPanel");
    }
}
