// Stand-in for the game: a living character, its messages and whether it stands indoors.
using UnityEngine;

public class Character : MonoBehaviour
{
    /// <summary>Dungeons and other interiors lie this high above the world.</summary>
    private const float InteriorHeight = 4000f;

    protected ZNetView m_nview;
    protected bool m_dead;
    public bool m_boss;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public static bool InInterior(Vector3 position) => position.y > InteriorHeight;

    public bool IsDead() => m_dead;

    public virtual bool IsTeleporting() => false;

    public virtual bool InAttack() => false;

    public virtual bool InDodge() => false;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance != null)
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }
}
