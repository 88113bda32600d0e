// Stand-in for the game: the pieces a building tool can place.
using System.Collections.Generic;
using UnityEngine;

public class PieceTable : ScriptableObject
{
    public List<GameObject> m_pieces = new List<GameObject>();
}
