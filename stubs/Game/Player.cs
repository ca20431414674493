// Stand-in for the game's Player class (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static bool m_debugMode;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    private float m_maxStamina = 50f;

    private long m_playerID;
    private string m_playerName = "";
    private int m_modelIndex;
    private float m_stamina = 50f;
    private float m_eitr;
    private bool m_godMode;
    private bool m_ghostMode;
    private bool m_noPlacementCost;
    private bool m_debugFly;
    private Transform m_attachPoint;
    private bool m_attached;
    private Heightmap.Biome m_currentBiome;
    private PieceTable m_buildPieces;
    private Piece m_selectedPiece;
    private CraftingStation m_currentStation;
    private readonly Dictionary<string, string> m_uniqueKeyValues = new Dictionary<string, string>();
    private readonly List<string> m_knownTexts = new List<string>();
    private readonly HashSet<string> m_knownRecipes = new HashSet<string>();

    private enum PlacementStatus { Valid, Invalid, MoreSpace }

    private GameObject m_placementGhost;
    private PlacementStatus m_placementStatus;
    private StatusEffect m_guardianSE;
    private ItemDrop.ItemData m_weaponLoaded;
    private bool m_reloadActionQueued;
    private int m_cachedFrame;
    private bool m_teleporting;
    private bool m_distantTeleport;
    private float m_teleportTimer;
    private Vector3 m_teleportTargetPos;
    private Quaternion m_teleportTargetRot;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Awake()
    {
        base.Awake();
    }

    public override bool IsPlayer() => true;

    public long GetPlayerID() => m_playerID;

    public void SetPlayerID(long playerID, string name)
    {
        m_playerID = playerID;
        m_playerName = name;
    }

    public string GetPlayerName() => m_playerName;

    public int GetPlayerModel() => m_modelIndex;

    public Heightmap.Biome GetCurrentBiome() => m_currentBiome;

    public bool IsAttached() => m_attached;

    public Transform GetAttachPoint() => m_attachPoint;

    /// <summary>
    /// Only the attach point is kept in this stub; every other argument is ignored.
    /// </summary>
    public void AttachStart(Transform attachPoint, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip, string attachAnimation, Vector3 detachOffset, Transform cameraPos = null)
    {
        m_attached = true;
        m_attachPoint = attachPoint;
    }

    public void AttachStop()
    {
        m_attached = false;
        m_attachPoint = null;
    }

    public override void UseStamina(float stamina)
    {
        m_stamina = Mathf.Max(0f, m_stamina - stamina);
    }

    public void AddStamina(float v)
    {
        m_stamina = Mathf.Min(m_maxStamina, m_stamina + v);
    }

    public override bool HaveStamina(float amount = 0f) => m_stamina >= amount;

    public float GetStamina() => m_stamina;

    public bool TryUseEitr(float eitr)
    {
        if (eitr <= 0f) return true;
        if (m_eitr < eitr) return false;
        m_eitr -= eitr;
        return true;
    }

    public bool InGodMode() => m_godMode;

    public void SetGodMode(bool godMode) => m_godMode = godMode;

    public bool InGhostMode() => m_ghostMode;

    public void SetGhostMode(bool ghostmode) => m_ghostMode = ghostmode;

    public bool NoCostCheat() => m_noPlacementCost;

    public void SetNoPlacementCost(bool value) => m_noPlacementCost = value;

    public void ToggleNoPlacementCost() => m_noPlacementCost = !m_noPlacementCost;

    public bool IsDebugFlying() => m_debugFly;

    public void ToggleDebugFly() => m_debugFly = !m_debugFly;

    public void AddUniqueKeyValue(string key, string value) => m_uniqueKeyValues[key] = value;

    public void RemoveUniqueKeyValue(string key) => m_uniqueKeyValues.Remove(key);

    public bool TryGetUniqueKeyValue(string key, out string value) => m_uniqueKeyValues.TryGetValue(key, out value);

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
    }

    public PieceTable GetBuildTool() => m_buildPieces;

    protected override void SetPlaceMode(PieceTable buildPieces)
    {
        m_buildPieces = buildPieces;
        if (m_buildPieces != null) m_buildPieces.UpdateAvailable(m_knownRecipes, this, false, m_noPlacementCost);
    }

    public List<Piece> GetBuildPieces() => m_buildPieces != null ? m_buildPieces.m_availablePieces : null;

    public Piece GetSelectedPiece() => m_selectedPiece;

    public void SetSelectedPiece(Piece piece) => m_selectedPiece = piece;

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public void SetCraftingStation(CraftingStation station) => m_currentStation = station;

    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            if (requirement.m_resItem == null) continue;
            int need = requirement.GetAmount(qualityLevel) * amount;
            if (m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < need) return false;
        }
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement requirement in requirements)
        {
            if (requirement.m_resItem == null) continue;
            int amount = requirement.GetAmount(qualityLevel) * multiplier;
            if (amount > 0) m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned(bool spawnValkyrie)
    {
        m_localPlayer = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void OnDeath()
    {
        m_weaponLoaded = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput()
    {
        return !m_teleporting && !IsDead();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<string, string>> GetKnownTexts()
    {
        List<KeyValuePair<string, string>> texts = new List<KeyValuePair<string, string>>();
        foreach (string key in m_knownTexts)
        {
            texts.Add(new KeyValuePair<string, string>(key, key));
        }
        return texts;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateWeaponLoading(ItemDrop.ItemData weapon, float dt)
    {
        if (weapon == null || !weapon.m_shared.m_attack.m_requiresReload || IsWeaponLoaded()) return;
        if (!m_reloadActionQueued && TryUseEitr(weapon.m_shared.m_attack.m_reloadEitrDrain)) QueueReloadAction();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetWeaponLoaded(ItemDrop.ItemData weapon)
    {
        m_weaponLoaded = weapon;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool IsWeaponLoaded()
    {
        return m_weaponLoaded != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void ResetLoadedWeapon()
    {
        SetWeaponLoaded(null);
        CancelReloadAction();
    }

    private void QueueReloadAction() => m_reloadActionQueued = true;

    private bool IsReloadActionQueued() => m_reloadActionQueued;

    private void CancelReloadAction() => m_reloadActionQueued = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ActivateGuardianPower()
    {
        if (m_guardianSE == null) return false;
        m_seman.AddStatusEffect(m_guardianSE, true);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TryPlacePiece(Piece piece)
    {
        if (piece == null || m_placementGhost == null) return false;
        UpdatePlacementGhost(true);
        if (m_placementStatus != PlacementStatus.Valid) return false;
        return PlacePiece(piece, m_placementGhost.transform.position, m_placementGhost.transform.rotation, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        GameObject placed = Instantiate(piece.gameObject, pos, rot);
        if (!m_noPlacementCost) ConsumeResources(piece.m_resources, 0);
        placed.GetComponent<Piece>().SetCreator(m_playerID);
        placed.GetComponent<Piece>().OnPlaced();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null) return;
        m_placementStatus = PlacementStatus.Valid;
        WearNTear surface = null;
        foreach (WearNTear piece in FindObjectsOfType<WearNTear>())
        {
            if (piece.gameObject != m_placementGhost && Vector3.Distance(piece.transform.position, m_placementGhost.transform.position) <= 1f) surface = piece;
        }
        if (surface != null && !surface.m_supports) m_placementStatus = PlacementStatus.Invalid;
        Piece ghostPiece = m_placementGhost.GetComponent<Piece>();
        if (ghostPiece == null) return;
        if (ghostPiece.m_noInWater && ZoneSystem.instance != null && m_placementGhost.transform.position.y < ZoneSystem.instance.m_waterLevel) m_placementStatus = PlacementStatus.Invalid;
        StationExtension extension = m_placementGhost.GetComponent<StationExtension>();
        if (extension != null && extension.OtherExtensionInRange(ghostPiece.m_spaceRequirement)) m_placementStatus = PlacementStatus.MoreSpace;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AutoPickup(float dt)
    {
        foreach (ItemDrop drop in FindObjectsOfType<ItemDrop>())
        {
            if (Vector3.Distance(drop.transform.position, transform.position) <= 2f && drop.CanPickup())
            {
                Pickup(drop.gameObject);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateTeleport(float dt)
    {
        if (!m_teleporting) return;
        m_teleportTimer += dt;
        if (m_teleportTimer <= 2f) return;
        transform.position = m_teleportTargetPos;
        transform.rotation = m_teleportTargetRot;
        if ((m_distantTeleport && m_teleportTimer <= 8f) || !ZNetScene.instance.IsAreaReady(m_teleportTargetPos)) return;
        m_teleporting = false;
        m_teleportTimer = 0f;
        ResetCloth();
    }

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (m_teleporting) return false;
        m_teleporting = true;
        m_distantTeleport = distantTeleport;
        m_teleportTimer = 0f;
        m_teleportTargetPos = pos;
        m_teleportTargetRot = rot;
        return true;
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsOwner()) return;
        UpdateTeleport(Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
        return inventory.RemoveOneItem(item);
    }

    private void ResetCloth()
    {
        m_cachedFrame = 0;
    }
}
