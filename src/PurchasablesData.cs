/*
 * Defines the purchasable catalogue: virtual-currency and in-app purchases, the items each grants,
 * and store listings that group purchasable ids. OnEnable builds id lookups over the serialized
 * lists, which the Get methods read and AddPurchasable extends, so it must run before any lookup.
 * ClonePurchasable copies a purchasable by reflection and then gives the copy its own item
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PurchasablesData : DataPage
{
	public enum VirtualCurrency
	{
		Coin,
	}
	
	/// <summary>
	/// Values are set out of declaration order, and members without an initializer continue from
	/// the one before: Life is 1, Time 3, BoovPowerBooster 9, CrossClearPowerUp 12, MagneticPowerUp
	/// 13, Tip 15, Smek 16, Lucy 17. Unity stores enum fields as numbers, so renumbering changes
	/// what saved data means.
	/// </summary>
	public enum PurchasableItemType
	{
		Coin,
		Life,
		LifeExtension = 5,
		UnlimitedLifeHour = 19,
		Move = 2,
		Time,
		SpawnRainbowsBooster = 8,
		BoovPowerBooster,
		RainbowfyPowerUp = 11,
		CrossClearPowerUp,
		MagneticPowerUp,
		UnlockProgressionGate = 10,
		CharacterMoveRefill = 14,
		Tip,
		Smek,
		Lucy,
		Pig=20,
		WheelOfSmekSpin = 18
	}
	
	public enum AnalyticCategory
	{
		None,
		SCPack,
		Life,
		Booster,
		PowerUp,
		CharacterAbility,
		SpecialOffer,
		Character,
		WheelOfSmek
	}

	[Serializable]
	public class PurchasableItem
	{
		public PurchasableItemType Type;
		public int Quantity;
	}
	
	[Serializable]
	public abstract class BasePurchasable
	{
		public string Id;
		
		public AnalyticCategory AnalyticCategory;

		public List<PurchasableItem> Items = new List<PurchasableItem>();
		/// <summary>
		/// First granted item, or null when Items is empty.
		/// </summary>
		public PurchasableItem Item
		{
			get { return Items.Count > 0 ? Items[0] : null; }
		}
	}
	
	[Serializable]
	public class VirtualCurrencyPurchasable : BasePurchasable
	{
		public VirtualCurrency Currency;
		public int Price;
	}
	
	[Serializable]
	public class IAPPurchasable : BasePurchasable
	{
		public int PlayPhoneId;
		public bool IsConsumable;
	}
	
	[Serializable]
	public class StoreListing
	{
		public string StoreId;
		public List<string> Purchasables;
		public string TopSeller;
	}
	
	[Serializable]
	public class CoinStoreDataOverride
	{
		public string SaleItemColorStyle;
	}
	
	/// <summary>
	/// An auto-property, so Unity does not serialize it; OnEnable clears it on each enable.
	/// </summary>
	public CoinStoreDataOverride CoinStoreOverride { get; set; }

	public List<StoreListing> StoreListings;
	
	public List<VirtualCurrencyPurchasable> VirtualCurrencyPurchasables;
	public List<IAPPurchasable> IAPPurchasables;

	private Dictionary<string, BasePurchasable> _idToPurchasableMap;
	private Dictionary<string, StoreListing> _idToStoreListingMap;
	
	public int ExpensiveCoinPackAboveQuantity = 200;
	
	//---------------------------------------------------------------------
	//------------------------ Initialization -----------------------------
	//---------------------------------------------------------------------

	protected override void OnEnable()
	{
		base.OnEnable();
		
		_idToPurchasableMap = new Dictionary<string, BasePurchasable>();
		_idToStoreListingMap = new Dictionary<string, StoreListing>();
		
		CoinStoreOverride = null;
				
		// IAP entries are indexed first, so a virtual-currency entry sharing an id replaces it in
		// the lookup while both stay in their lists.
		foreach (BasePurchasable purchasable in IAPPurchasables)
		{
			_idToPurchasableMap[purchasable.Id] = purchasable;
		}
		
		foreach (BasePurchasable purchasable in VirtualCurrencyPurchasables)
		{
			_idToPurchasableMap[purchasable.Id] = purchasable;
		}
		
		foreach (var listing in StoreListings)
		{
		  // A later listing with the same StoreId overwrites an earlier one.
		  _idToStoreListingMap[listing.StoreId] = listing;
		}
	}
	
	//---------------------------------------------------------------------
	
	public BasePurchasable ClonePurchasable(BasePurchasable source)
	{
		if (source == null)
		{
			return null;
		}

		Type sourceType = source.GetType();
		// The runtime type is concrete, so it can be created even though the declared type is
		// abstract; it needs a parameterless constructor.
		BasePurchasable deepCopy = (BasePurchasable)Activator.CreateInstance(sourceType);
		// Without DeclaredOnly this also returns the public fields inherited from BasePurchasable,
		// so Id, AnalyticCategory and Items are copied along with the subtype's own fields; Items
		// at this point is the source's list object.
		foreach (FieldInfo field in sourceType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
		{
			field.SetValue(deepCopy, field.GetValue(source));
		}

		// Replaces the shared list with new item objects so edits to the clone's items leave the
		// source untouched; null entries stay null, and a null list stays null from the field
		// copy.
		if (source.Items != null)
		{
			deepCopy.Items = new List<PurchasableItem>();
			foreach (PurchasableItem item in source.Items)
			{
				PurchasableItem itemCopy = null;
				if (item != null)
				{
					itemCopy = new PurchasableItem();
					itemCopy.Type = item.Type;
					itemCopy.Quantity = item.Quantity;
				}
				deepCopy.Items.Add(itemCopy);
			}
		}
		return deepCopy;
	}
	//---------------------------------------------------------------------
	//------------------------- Public functions --------------------------
	//---------------------------------------------------------------------

	public BasePurchasable GetPurchasableById(string id)
	{
		BasePurchasable purchasable = null;
		// Returns null for an unknown id; a null id makes TryGetValue throw.
		_idToPurchasableMap.TryGetValue(id, out purchasable);
		return purchasable;
	}

	//---------------------------------------------------------------------

	public StoreListing GetStoreListingByStoreId(string storeId)
	{
		StoreListing listing = null;
		_idToStoreListingMap.TryGetValue(storeId, out listing);
		return listing;
	}

	//---------------------------------------------------------------------

	public void AddPurchasable(BasePurchasable purchasable)
	{
		// Indexing first means a duplicate or null id throws before either list changes. Any type
		// that is not an IAPPurchasable goes to the virtual-currency list, where the as cast gives
		// null for any other subtype.
		_idToPurchasableMap.Add(purchasable.Id, purchasable);
		if (purchasable is IAPPurchasable)
		{
			IAPPurchasables.Add(purchasable as IAPPurchasable);
		}
		else
		{
			VirtualCurrencyPurchasables.Add(purchasable as VirtualCurrencyPurchasable);
		}
	}	
}

//------------------------------------------------------------------------
//----------------------------- Extension --------------------------------
//------------------------------------------------------------------------

public static class PurchasableItemTypeExtensions
{
	public static bool IsCurrency(this PurchasablesData.PurchasableItemType type)
	{
		// Coin is the only item type counted as currency.
		return type == PurchasablesData.PurchasableItemType.Coin;
	}
}
