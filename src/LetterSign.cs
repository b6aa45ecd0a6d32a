/*
 * Holds named groups that map characters to visual objects, plus a text string. OnTextChanged
 * passes this transform to Extents.Clear.
 */
using UnityEngine;

public class LetterSign : MonoBehaviour
{
    [System.Serializable]
    public class LetterGroup
    {
        public string groupName;
        public Letter[] letters;
    }

    [System.Serializable]
    public class Letter
    {
        public char character;
        public GameObject visualObject;
    }

    public LetterGroup[] letterGroups;

    public string text;

    public void OnTextChanged()
    {
        Extents.Clear(transform);
    }
}
