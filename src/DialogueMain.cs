/// <summary>
/// A named dialogue branch, holding its entries and a cursor into them.
/// </summary>
[System.Serializable]
public class DialogueMain
{
    public string text;
    public DialogueEntry[] dialogueEntries;

    public int curIndex = 0;
}
