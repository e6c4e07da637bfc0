/*
 * Opens a door a single time: the first Interact call removes the door from the manager's list of
 * doors to open, enables its animator and plays the open sound. Later calls return at once.
 */
using System;
using UnityEngine;
using Object = System.Object;

public class Door : Utils.Interactable
{
    [Header("Settings")]
    public bool disableDoorInteractions;

    [Header("Prefab References")]
    public Transform navigationTarget;

    private Animator animator;
    private bool hasBeenInteracted;
    private DoorManager doorManager;
    private AudioManager audioManager;

    private void Awake()
    {
        animator = GetComponent<Animator>();

        // Doors with interactions disabled never register with the manager, so it never picks
        // them, and their manager references stay unset.
        if (disableDoorInteractions)
        {
            return;
        }

        doorManager = DoorManager.Get();
        audioManager = AudioManager.Get();
        doorManager.RegisterDoor(this);
    }

    public void Interact()
    {
        if (hasBeenInteracted)
        {
            return;
        }

        hasBeenInteracted = true;
        doorManager.RegisterDoorAsOpen(this);
        animator.enabled = true;
        
        audioManager.PlayDoorOpen(0, 0.3f);
    }

    public void DisableAnimator()
    {
        animator.enabled = false;
    }
}
