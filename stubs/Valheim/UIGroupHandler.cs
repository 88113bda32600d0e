// Stand-in for the game: groups UI controls for gamepad navigation.
using UnityEngine;

public class UIGroupHandler : MonoBehaviour
{
}
