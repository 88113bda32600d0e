// Stand-in for the game: a lasting effect on a character, such as what a potion gives.
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
}
