// Stand-in for the game: GuiScaler, which scales a canvas with the game's GUI scale setting; with
// no screen to fit, the canvas keeps the scale it was given.
using UnityEngine;

public class GuiScaler : MonoBehaviour
{
}
