// Stand-in for the game: Turret, a defence loaded with one kind of ammo at a time.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Turret : MonoBehaviour, Hoverable, Interactable
{
    [Serializable]
    public class AmmoType
    {
        public ItemDrop m_ammo;
    }

    public string m_name = "Turret";
    public int m_maxAmmo = 40;
    public List<AmmoType> m_allowedAmmo = new List<AmmoType>();
    public EffectList m_addAmmoEffect = new EffectList();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        m_nview.Register<string>("RPC_AddAmmo", RPC_AddAmmo);
    }

    /// <summary>
    /// Ammo only rises here: this turret never aims or fires, so nothing spends it, unlike the
    /// game's turret.
    /// </summary>
    public int GetAmmo() => m_nview.GetZDO().GetInt(ZDOVars.s_ammo);

    public string GetAmmoType() => m_nview.GetZDO().GetString(ZDOVars.s_ammoType);

    public string GetHoverText() =>
        Localization.instance.Localize(m_name + " ( " + GetAmmo() + "/" + m_maxAmmo + " )\n[$KEY_Use] $piece_turret_addammo");

    public string GetHoverName() => m_name;

    public bool Interact(Humanoid user, bool hold, bool alt) => false;

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (item.m_dropPrefab == null || !m_allowedAmmo.Exists(ammo => ammo.m_ammo != null && ammo.m_ammo.gameObject.name == item.m_dropPrefab.name))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
            return false;
        }
        if (GetAmmo() > 0 && GetAmmoType() != item.m_dropPrefab.name)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_turretotherammo");
            return false;
        }
        if (GetAmmo() >= m_maxAmmo)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        if (!user.GetInventory().HaveItem(item.m_shared.m_name))
            return false;
        user.GetInventory().RemoveItem(item.m_shared.m_name, 1);
        m_nview.InvokeRPC("RPC_AddAmmo", item.m_dropPrefab.name);
        return true;
    }

    private void RPC_AddAmmo(long sender, string name)
    {
        if (!m_nview.IsOwner() || (GetAmmo() > 0 && GetAmmoType() != name))
            return;
        m_nview.GetZDO().Set(ZDOVars.s_ammo, Mathf.Min(GetAmmo() + 1, m_maxAmmo));
        m_nview.GetZDO().Set(ZDOVars.s_ammoType, name);
        m_addAmmoEffect.Create(transform.position, transform.rotation);
    }

    /// <summary>Drops the loaded ammo when the turret is destroyed.</summary>
    private void OnDestroyed()
    {
        GameObject ammo = ObjectDB.instance.GetItemPrefab(GetAmmoType());
        for (int left = GetAmmo(); ammo != null && left > 0; left--)
            Instantiate(ammo, transform.position + Vector3.up, Quaternion.identity);
        m_nview.GetZDO().Set(ZDOVars.s_ammo, 0);
    }
}
