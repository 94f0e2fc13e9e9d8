// How a level is played: spelling words, or answering questions (Chapters 4 and 5)
public enum GameMode
{
    WordBattle,
    QuestionAnswer
}
