using UnityEngine;

/// <summary>
/// One Q&amp;A entry; the answer is matched against the selected tiles after uppercasing both.
/// </summary>
[System.Serializable]
public class QuestionData
{
    [TextArea]
    public string question;      // The main question
    public string answer;        // The answer (e.g., "NUMBER")
    [TextArea(3, 10)]            // Gives you a bigger text box in the Inspector
    public string explanation;   // The deep description (3-5 lines)
}
