/*
 * Shows enemy HP as a fraction on a Slider and adds 10 coins to an on-screen counter when HP falls
 * to zero or below.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnemyController : MonoBehaviour
{
    public int maxHP = 100;
    public int currentHP;
    public Slider hpBar;

    private int coins = 0;
    public TextMeshProUGUI coinText;

    void Start()
    {
        currentHP = maxHP;
    }

    public void TakeDamage(int dmg)
    {
        currentHP -= dmg;
        // The float cast avoids integer division, so 70 out of 100 gives 0.7 instead of 0.
        hpBar.value = (float)currentHP / maxHP;

        if (currentHP <= 0) WinLevel();
    }

    void WinLevel()
    {
        coins += 10;
        coinText.text = coins.ToString();
        Debug.Log("YOU WIN LEVEL");
    }
}
