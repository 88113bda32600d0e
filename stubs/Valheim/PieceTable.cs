// Stand-in for the game: the pieces a building tool can place; a tool has one or none.
using UnityEngine;

public class PieceTable : ScriptableObject
{
}
