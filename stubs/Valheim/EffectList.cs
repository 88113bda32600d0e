// Stand-in for the game: the sounds and particles an action plays; none are made here.
using UnityEngine;

public class EffectList
{
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        return new GameObject[0];
    }
}
