using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TileController : MonoBehaviour
{
    [Header("Tile Parts")]
    public TextMeshProUGUI letterText;
    public Image backgroundImage;
    public Outline outline; // Off until a hint makes the tile glow

    [Header("State")]
    public bool isInSpellSlot = false;

    public char MyLetter { get; private set; }
    private GameManager manager;

    public void Setup(char letter, GameManager gameManager)
    {
        MyLetter = letter;
        manager = gameManager;
        if (letterText) letterText.text = letter.ToString();

        // The typed letters and the hints look the tiles up here
        manager.allTiles.Add(this);

        Button button = GetComponent<Button>();
        if (button) button.onClick.AddListener(() => manager.HandleTileClick(this));
    }
}
