// Stand-in for the game: a sign piece that shows a text.
using UnityEngine;

public class Sign : MonoBehaviour
{
    public TMPro.TextMeshProUGUI m_textWidget;
    public string m_name = "Sign";
}
