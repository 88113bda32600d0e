// Stand-in for the game: the inventory screen's dialog for splitting a stack.
using UnityEngine;

public class SplitDialog : MonoBehaviour
{
    public bool IsActive => gameObject.activeInHierarchy;
}
