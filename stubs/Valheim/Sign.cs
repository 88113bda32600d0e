// Stand-in for the game: a sign piece that shows a text.
using UnityEngine;

public class Sign : MonoBehaviour
{
    public TMPro.TMP_Text m_textWidget;
    public string m_name = "Sign";
}
