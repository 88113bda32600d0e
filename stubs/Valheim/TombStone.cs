// Stand-in for the game: a grave that holds a dead player's items.
using UnityEngine;

public class TombStone : MonoBehaviour
{
}
