// Stand-in for the game's assembly: the items, counters, players, server and managers that the
// mod reaches, on one machine that is both the server and the only observer.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hover panel and the interaction cues: it prints what it shows and keeps the last text.
/// </summary>
public static class Panel
{
    public static string Shown = "";
    public static void Show(string text)
    {
        Shown = text;
        Console.WriteLine(text);
    }
}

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
    /// <summary>
    /// Every item starts at weight 1, which is normal dynamite.
    /// </summary>
    public SyncVar<float> _syncedRandomWeight = new SyncVar<float> { Value = 1f };
    public Currency _currency;
    public Player SyncedHolder;
    /// <summary>
    /// The item's own weight, which the save keeps.
    /// </summary>
    public float _weight = 1f;
    public string GetName() => name;
    /// <summary>
    /// The save holds no synced random weight, so a loaded item starts with a new one's.
    /// </summary>
    public void LoadFromSave(SavedItem savedItem) { _weight = savedItem.Weight; }
}

public class Explosive : Item
{
    public Explosive() { name = "Dynamite"; }
    /// <summary>
    /// A stick's stock blast.
    /// </summary>
    public ExplosionInfo _explosionInfo = new ExplosionInfo
    {
        _damage = 30, damageRadius = 4f, _forceRadius = 6f, _itemForce = 10f, _boatForce = 20f, _playerForce = 15f,
        _underwaterFishMinMax = new Vector2Int(1, 3), _screenShakeAmount = 1f,
    };
    /// <summary>
    /// The stick's model: a red body with a white label, a grey fuse and a half see-through
    /// shadow, with its normal map. Sticks share the textures; each renderer has its own material.
    /// </summary>
    public Renderer[] _renderers = { Model() };
    static readonly Shader Lit = new Shader("Standard", ("_Color", ShaderPropertyType.Color),
        ("_MainTex", ShaderPropertyType.Texture), ("_BumpMap", ShaderPropertyType.Texture));
    static readonly Texture2D Body = Paint("Dynamite_Albedo", new Color32(200, 30, 30, 255),
        new Color32(255, 255, 255, 255), new Color32(128, 128, 128, 255), new Color32(150, 20, 20, 128));
    static readonly Texture2D Normals = Paint("Dynamite_Normal", new Color32(128, 128, 255, 255), new Color32(140, 128, 250, 255));

    public static Renderer Model()
    {
        var material = new Material(Lit);
        material.SetTexture("_MainTex", Body);
        material.SetTexture("_BumpMap", Normals);
        return new Renderer { materials = new[] { material } };
    }

    static Texture2D Paint(string name, params Color32[] pixels)
    {
        var texture = new Texture2D(2, pixels.Length / 2, TextureFormat.RGBA32, true, false) { name = name };
        texture.SetPixels32(pixels);
        return texture;
    }

    /// <summary>
    /// The engine calls it every frame.
    /// </summary>
    public void Update() { }
    /// <summary>
    /// Going off is the server's call.
    /// </summary>
    public void Explode() => ExplosionManager.Instance.ServerExplode(this, _explosionInfo);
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
    public static ExplosionManager Instance;
    /// <summary>
    /// The last blast that the server applied, and the last effects played.
    /// </summary>
    public ExplosionInfo Applied, Played;

    public void ServerExplode(Item item, ExplosionInfo info)
    {
        if (info.HasExploded) return;
        info.HasExploded = true;
        Applied = info;
        Console.WriteLine($"Blast: damage {info._damage}, radius {info.damageRadius}, force radius {info._forceRadius}, " +
            $"forces {info._itemForce}/{info._boatForce}/{info._playerForce}, " +
            $"fish {info._underwaterFishMinMax.x}-{info._underwaterFishMinMax.y}, shake {info._screenShakeAmount}");
        // The observers RPC; this machine is the only observer.
        RpcLogic___ObserverExplode_2290(item);
    }

    public void ExplodeEffects(ExplosionInfo info)
    {
        Played = info;
        Console.WriteLine($"Effects: radius {info.damageRadius}, shake {info._screenShakeAmount}");
    }

    /// <summary>
    /// Observers play the effects with their own stock info for the item, not the server's numbers.
    /// </summary>
    public void RpcLogic___ObserverExplode_2290(Item item)
    {
        if (item is Explosive explosive) ExplodeEffects(explosive._explosionInfo);
    }
}

public class Interactable : MonoBehaviour
{
    public virtual void Interact(Player player) => Panel.Show("*click*");
}

public class Purchasable : Interactable
{
    public string _hoverString = "", _upgrade = "", _fullDescription = "";
    public bool _isHovering, _isFree, _customCanBuy;
    public int _customCost;
    public Currency _customCurrency;
    public virtual void Hover()
    {
        // The panel is drawn once when hovering starts, not every frame.
        if (_isHovering) return;
        Panel.Show(_hoverString + "\n" + _fullDescription);
        _isHovering = true;
    }
    public void CantBuyEffects() => Panel.Show("Can't buy");
}

public class BulletPurchasable : Purchasable
{
    public bool _forArrows;
    public const int Price = 20;
    string Kind => _forArrows ? "Arrows" : "Bullets";
    public override void Hover()
    {
        _upgrade = "Upgrade " + Kind;
        _fullDescription = Kind + " hit harder";
        _hoverString = _upgrade + " $" + Price + "\n" + SpriteManager.GetPickUpInput();
        base.Hover();
    }
    public override void Interact(Player player)
    {
        base.Interact(player);
        if (!MoneyManager.CanAfford(Price, Currency.Dollar)) { CantBuyEffects(); return; }
        MoneyManager.RemoveMoney(Price, player, Currency.Dollar);
        Panel.Show(Kind + " upgraded");
    }
}

public class Player : MonoBehaviour
{
    public static Player LocalPlayer;
    public PlayerHolding Holding = new PlayerHolding();
    public Inventory Inventory = new Inventory();
    public bool IsDeinitializing;
    public string SteamName = "";
    public void PickUp(Item item)
    {
        Holding.HeldItem = item;
        item.SyncedHolder = this;
    }
}

public class PlayerHolding : MonoBehaviour
{
    public Item HeldItem;
}

public class Inventory : MonoBehaviour
{
    public InventorySlot[] _itemSlots = { new InventorySlot(), new InventorySlot() };
}

public class InventorySlot : MonoBehaviour
{
    /// <summary>
    /// Draws the item that the slot shows; the stand-in game has only the dynamite model.
    /// </summary>
    public Renderer _renderer = Explosive.Model();
    public Item Item;
    public void ApplySkin(Item item) { Item = item; }
}

public class Server : MonoBehaviour
{
    public static Server Instance;
    /// <summary>
    /// The network runs the logic method on the server, which is this machine.
    /// </summary>
    public void BuyBait(Player player, byte baitId, int cost) => RpcLogic___BuyBait_3360(player, baitId, cost);
    public void RpcLogic___BuyBait_3360(Player player, byte baitId, int cost)
    {
        MoneyManager.RemoveMoney(cost, player, Currency.Dollar);
        Console.WriteLine($"{player.SteamName} bought bait {baitId} for ${cost}");
    }
}

public static class MoneyManager
{
    public static readonly Dictionary<Currency, int> Balance = new Dictionary<Currency, int>
    {
        [Currency.Dollar] = 0,
        [Currency.Euro] = 0,
    };
    public static bool CanAfford(int amount, Currency currency) => Balance[currency] >= amount;
    public static void RemoveMoney(int amount, Player player, Currency currency) => Balance[currency] -= amount;
}

public static class SpriteManager
{
    /// <summary>
    /// The prompt for the pick-up key.
    /// </summary>
    public static string GetPickUpInput() => "[E]";
}

public static class SaveManager
{
    public static SavedItem ItemToSavedItem(Item item) => new SavedItem { Weight = item._weight };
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
