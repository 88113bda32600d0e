// Stand-in for the game: ties a UI control to a gamepad button; it does nothing without a gamepad.
using UnityEngine;

public class UIGamePad : MonoBehaviour
{
}
