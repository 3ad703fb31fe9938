// Stand-in for the game's assembly: the items, counters, players, server and managers that the
// mod reaches, on one machine that is both the server and the only observer.
using UnityEngine;

/// <summary>
/// A value the server writes and every peer reads.
/// </summary>
public class SyncVar<T>
{
    public T Value;
}

public enum Currency { Dollar, Euro }

public class Item : MonoBehaviour
{
    public SyncVar<float> _syncedRandomWeight = new SyncVar<float>();
    public Currency _currency;
    public Player SyncedHolder;
    public string GetName() => name;
    public void LoadFromSave(SavedItem savedItem) { }
}

public class Explosive : Item
{
    public Renderer[] _renderers = new Renderer[0];
    public void Update() { }
}

public class ExplosionInfo
{
    public int _damage;
    public float damageRadius, _forceRadius, _itemForce, _boatForce, _playerForce, _screenShakeAmount;
    public Vector2Int _underwaterFishMinMax;
    public bool HasExploded;
}

public class ExplosionManager : MonoBehaviour
{
    public void ServerExplode(Item item, ExplosionInfo info) { }
    public void ExplodeEffects(ExplosionInfo info) { }
    public void RpcLogic___ObserverExplode_2290(Item item) { }
}

public class Interactable : MonoBehaviour
{
    public virtual void Interact(Player player) { }
}

public class Purchasable : Interactable
{
    public string _hoverString = "", _upgrade = "", _fullDescription = "";
    public bool _isHovering, _isFree, _customCanBuy;
    public int _customCost;
    public Currency _customCurrency;
    public virtual void Hover() { }
    public void CantBuyEffects() { }
}

public class BulletPurchasable : Purchasable
{
    public bool _forArrows;
    public override void Hover() => base.Hover();
    public override void Interact(Player player) => base.Interact(player);
}

public class Player : MonoBehaviour
{
    public static Player LocalPlayer;
    public PlayerHolding Holding = new PlayerHolding();
    public Inventory Inventory = new Inventory();
    public bool IsDeinitializing;
    public string SteamName = "";
}

public class PlayerHolding : MonoBehaviour
{
    public Item HeldItem;
}

public class Inventory : MonoBehaviour
{
    public InventorySlot[] _itemSlots = new InventorySlot[0];
}

public class InventorySlot : MonoBehaviour
{
    public Renderer _renderer;
    public Item Item;
    public void ApplySkin(Item item) { }
}

public class Server : MonoBehaviour
{
    public static Server Instance;
    public void BuyBait(Player player, byte baitId, int cost) { }
    public void RpcLogic___BuyBait_3360(Player player, byte baitId, int cost) { }
}

public static class MoneyManager
{
    public static bool CanAfford(int amount, Currency currency) => false;
    public static void RemoveMoney(int amount, Player player, Currency currency) { }
}

public static class SpriteManager
{
    public static string GetPickUpInput() => "";
}

public static class SaveManager
{
    public static SavedItem ItemToSavedItem(Item item) => new SavedItem();
}

public class SavedItem
{
    public float Weight;
}

public class OnlineIslandManager : MonoBehaviour
{
    public static OnlineIslandManager Instance;
    /// <summary>
    /// Counted from 0.
    /// </summary>
    public static int CurIsland;
}
