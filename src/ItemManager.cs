/*
 * Keeps lists of registered furniture and gives each available item prefab to a different,
 * randomly chosen piece of furniture that can spawn items. LevelManager.Start calls
 * DistributeItems. Item holders go in a separate list and are looked up by the item type they
 * accept, which gives the player a place to carry each picked-up type.
 */
using System;
using System.Collections.Generic;
using Furnitures;
using UnityEngine;

public class ItemManager : MonoBehaviour
{
    [Header("Prefab References")]
    public List<GameObject> availableItemsList = new List<GameObject>();
    
    [HideInInspector]
    public List<Furniture> furnitureList = new List<Furniture>();
    
    
    private static ItemManager instance;
    private List<Furniture> furnitureItemHolderList = new List<Furniture>();

    public static ItemManager Get()
    {
        if (instance == null)
        {
            instance = (ItemManager)FindObjectOfType(typeof(ItemManager));
        }
        return instance;
    }

    public void RegisterFurniture(Furniture furniture)
    {
        furnitureList.Add(furniture);
    }
    
    public void RegisterFurnitureItemHolder(Furniture furniture)
    {
        furnitureItemHolderList.Add(furniture);
    }
    
    public void DistributeItems()
    {
        if (furnitureList.Count < availableItemsList.Count)
        {
            Debug.LogError("There are more items available to distribute than furniture to use!");
            return;
        }

        // Only furniture flagged canSpawnItem is a candidate; the count check above uses the full
        // list.
        var availableFurnitureList = furnitureList.FindAll(furniture => furniture.canSpawnItem);
        
        foreach (GameObject item in availableItemsList)
        {
            Furniture furniture = availableFurnitureList[UnityEngine.Random.Range(0, availableFurnitureList.Count)];
            furniture.Init(item);
            // Removing the chosen furniture means no two items land on the same piece; for
            // example, three items and five candidates leave two empty.
            availableFurnitureList.Remove(furniture);
        }
    }

    public Transform GetFurnitureItemHolderPositionForItem(Utils.ItemType itemType)
    {
        if (itemType == Utils.ItemType.None)
        {
            Debug.LogError("Item of type NONE has been picked up!");
        }
        
        // Returns the transform of the first registered holder whose type matches.
        return furnitureItemHolderList.Find(furniture => furniture.itemTypeHolder == itemType).transform;
    }
}
