/*
 * Moves an item between held and dropped states. Holding freezes its physics, parents it above the
 * holder and turns its animator on. Dropping unparents it and clears its constraints, then either
 * pushes it forward or places it at a point. The drop calls leave the animator alone, so callers
 * turn it off through ItemPlacedOrDropped.
 */
using Furnitures;
using UnityEngine;

public class Item : Utils.Interactable
{
    [Header("Settings")]
    public Utils.ItemType itemType;
    public float holdingItemOffset = 2f;
    
    [Header("Prefab References")]
    public GameObject meshRef;
    
    private Animator animator;
    private Rigidbody itemRigidbody;
    private void Awake()
    {
        animator = GetComponent<Animator>();
        itemRigidbody = GetComponent<Rigidbody>();
    }

    public void ItemPlacedOrDropped()
    {
        animator.enabled = false;
    }

    public void DropItem(Transform parent)
    {
        transform.SetParent(null);
        itemRigidbody.constraints = RigidbodyConstraints.None;
        // The push is 150 along the given transform's forward, applied with the default force
        // mode.
        itemRigidbody.AddForce(parent.forward * 150);
    }

    public void DropItem(Vector3 position)
    {
        transform.SetParent(null);
        itemRigidbody.constraints = RigidbodyConstraints.None;
        transform.position = position;
    }

    public void FreezItem()
    {
        itemRigidbody.constraints = RigidbodyConstraints.FreezeAll;
    }
    
    public void MoveItemToParent(Transform parent, Vector3 hoverLocation)
    {
        itemRigidbody.constraints = RigidbodyConstraints.FreezeAll;
        transform.SetParent(parent);
        transform.rotation = Quaternion.identity;
        Vector3 position = hoverLocation;
        // The item floats holdingItemOffset above the hover point; for example, a hover y of 1
        // with the default offset of 2 puts it at y 3.
        position.y += holdingItemOffset; 
        transform.position = position;
        
        
        animator.enabled = true;
    }
}
