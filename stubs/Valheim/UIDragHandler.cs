// Stand-in for the game: lets a UI element be dragged.
using UnityEngine;

public class UIDragHandler : MonoBehaviour
{
}
