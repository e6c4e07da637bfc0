/*
 * Models furniture that wears down and can be repaired, and that may hold an item. Awake registers
 * it with ItemManager by its interactable type. Init places an item at the spawn point. While the
 * destroy or repair flags set by the Start/Stop calls are on, Update moves currentHealth between 0
 * and 1. When health reaches 0, Break plays the break sound and passes the held item to
 * ItemPlacedOrDropped and DropItem.
 */
using UnityEngine;
using Utils;

namespace Furnitures
{
    public class Furniture : Interactable
    {
        [Header("Settings")]
        public bool canSpawnItem;
        public ItemType itemTypeHolder;
        public BreakSoundType breakSoundType;
        public float destroySpeed = 0.33f;
        public float repairSpeed = 0.25f;

        [Header("Prefab References")]
        public Transform itemSpawnPosition;
        public Canvas canvas;

        [HideInInspector]
        public Item item;
        [HideInInspector]
        public float currentHealth = 1f;
        [HideInInspector]
        public bool isDestroying;

        private bool isRepairing;
        private ItemManager itemManager;
        private AudioManager audioManager;

        private void Awake()
        {
            itemManager = ItemManager.Get();
            audioManager = AudioManager.Get();
            canvas.enabled = false;

            if (interactableType == InteractableType.Furniture)
            {
                itemManager.RegisterFurniture(this);
            }
            else if (interactableType == InteractableType.ItemHolder)
            {
                itemManager.RegisterFurnitureItemHolder(this);
            }
        }

        private void Update()
        {
            if (isDestroying)
            {
                // At the default 0.33 per second, a piece at full health breaks after about 3
                // seconds (1 / 0.33). Both flags can be on together, which gives a net loss of
                // 0.08 per second.
                currentHealth -= destroySpeed * Time.deltaTime;

                if (currentHealth <= 0)
                {
                    Break();
                }
            }

            if (isRepairing)
            {
                // Capped at 1: at the default 0.25 per second, repairing from 0 takes 4 seconds.
                // Repair also works at 0 health, which lets StartDestroying accept the piece again
                // afterwards.
                currentHealth = Mathf.Clamp(currentHealth + repairSpeed * Time.deltaTime, 0, 1f);
            }
        }

        public void Init(GameObject itemPrefab)
        {
            // Needs itemSpawnPosition assigned; the spawned item becomes a child of the spawn
            // point, so it moves with the furniture.
            item = Instantiate(itemPrefab, itemSpawnPosition.position, itemSpawnPosition.rotation, itemSpawnPosition).GetComponent<Item>();
            item.FreezItem();
        }

        public void StartDestroying()
        {
            // Only plain furniture whose itemTypeHolder is None can be destroyed, and a piece
            // already at 0 health is not started again.
            if (interactableType != InteractableType.Furniture || itemTypeHolder != ItemType.None || currentHealth <= 0)
            {
                return;
            }

            isDestroying = true;
        }

        public void StopDestroying()
        {
            isDestroying = false;
        }

        public void StartRepairing()
        {
            isRepairing = true;
        }

        public void StopRepairing()
        {
            isRepairing = false;
        }

        private void Break()
        {
            currentHealth = 0;
            isDestroying = false;
            // The enum's numeric value selects which break sound AudioManager plays.
            audioManager.PlayBreak(transform.position, (int)breakSoundType);

            if (item)
            {
                item.ItemPlacedOrDropped();
                item.DropItem(itemSpawnPosition.position);
                // Cleared so that breaking the piece again after a repair does not drop the same
                // item a second time.
                item = null;
            }
        }
    }
}
