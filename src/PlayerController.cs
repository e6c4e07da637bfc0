/*
 * Drives the player. FixedUpdate moves the rigidbody relative to the camera pivot and selects the
 * nearest furniture in range. Update handles the dash and its cooldown, mouse turning, scroll
 * zoom, and the keys for dropping, taking, submitting and destroying. Trigger enter and exit keep
 * the list of furniture in range, and the selection is stored in interactable. Items are picked up
 * either by walking into a loose one or by taking the one held by the selected furniture.
 */
using System;
using System.Collections.Generic;
using Furnitures;
using UnityEngine;
using UnityEngine.UI;


public class PlayerController : MonoBehaviour
{
    [Header("Player Movement Settings")]
    public float speed = 3.5f;
    
    /// <summary>
    /// UiManager overwrites this with the saved setting in its Awake.
    /// </summary>
    public float mouseSensitivity = 500f; 
    
    public float dashSpeed = 6.5f;
    public float dashDuration = 0.3f;
    public float dashCooldown = 5f;
    public GameObject cameraRotation;
    public GameObject meshRef;
    public Image dashIndicator;
    public ParticleSystem dashParticles;

    private bool isDashing = false;
    /// <summary>
    /// dashTimer counts down the active dash; dashCooldownTimer counts down to the next allowed
    /// dash and also drives the indicator fill.
    /// </summary>
    private float dashTimer;
    private float dashCooldownTimer;
    
    [Header("Player Zoom Settings")]
    public AnimationCurve zoomCurve;
    public float maxZoom = 1f;
    public float zoomSensitivity = 1f;
    /// <summary>
    /// Clamped between minZoom and maxZoom; Update turns it into the camera's local height and
    /// distance.
    /// </summary>
    private float zoomLevel = 1f;
    public float minZoom = 0f;
    /// <summary>
    /// The distances are negative local z values, which put the camera behind its parent along the
    /// parent's forward axis.
    /// </summary>
    public float minDistance = -.5f;
    public float maxDistance = -1.6f;
    public float minHeight = 0.5f;
    public float maxHeight = 1.7f;
    public GameObject cameraLookAtPoint;
    private Camera mainCamera;
    
    private AudioManager audioManager;
    private Rigidbody rigidbodyRef;
    private Animator animator;

    /// <summary>
    /// Holds the furniture whose triggers the player is inside, without duplicates; the nearest
    /// becomes interactable.
    /// </summary>
    private List<Furniture> activeFurnitureTriggers = new List<Furniture>();

    [Header("Debug")]
    public Furniture interactable;
    public Item itemHolding;
    
    private static PlayerController instance;
    public static PlayerController Get()
    {
        if (instance == null)
        {
            instance = (PlayerController)FindObjectOfType(typeof(PlayerController));
        }
        return instance;
    }
    
    private void Start()
    {
        mainCamera = Camera.main;
        audioManager = AudioManager.Get();
        rigidbodyRef = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();

        // Scales dash animation playback inversely with dashDuration; the default 0.3 gives 1.2 /
        // 0.3 = 4.
        animator.SetFloat("DashSpeed", 1.2f / dashDuration);
    }

    private void FixedUpdate()
    {
        Vector3 movement = Vector3.zero;
        // The cross of the pivot's forward with up points to its left, which is why A adds this
        // vector and D subtracts it.
        Vector3 playerSideMovement = Vector3.Cross(cameraRotation.transform.forward, Vector3.up);

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            movement += cameraRotation.transform.forward;
        }

        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            movement += playerSideMovement;
        }

        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            movement -= playerSideMovement;
        }

        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            movement -= cameraRotation.transform.forward;
        }

        // Normalizing keeps diagonal input from being faster; with no keys pressed the vector
        // stays zero.
        movement = movement.normalized;

        if (isDashing)
        {
            // The step length is speed times the fixed step; for example, 6.5 * 0.02 moves 0.13
            // units per step while dashing.
            movement *= (dashSpeed * Time.fixedDeltaTime);
            
            dashTimer -= Time.fixedDeltaTime;
            // The dash ends in the step where the timer reaches zero, after that step has already
            // moved at dash speed.
            if (dashTimer <= 0f)
            {
                isDashing = false;
                animator.SetBool("isDashing", false);
            }
        }
        else
        {
            movement *= (speed * Time.fixedDeltaTime);
        }

        rigidbodyRef.MovePosition(rigidbodyRef.position + movement);
        
        // Re-selecting every physics step lets the choice change as the player moves while inside
        // several triggers.
        SetClosestFurnitureAsInteractable();
    }
    
    private void Update()
    {
        // Handle the cooldown
        if (dashCooldownTimer > 0)
        {
            dashCooldownTimer -= Time.deltaTime;
            // The fill is the remaining share of the cooldown; for example, 2.5 left of 5 gives
            // 0.5, and it snaps to 0 when the cooldown runs out.
            dashIndicator.fillAmount = dashCooldownTimer > 0 ? dashCooldownTimer / dashCooldown : 0;
        }
        
        // Check for dash input
        if (Input.GetKeyDown(KeyCode.LeftShift) && !isDashing && dashCooldownTimer <= 0)
        {
            isDashing = true;
            dashTimer = dashDuration;
            dashCooldownTimer = dashCooldown;
            dashParticles.Play();
            
            audioManager.PlayDashSfx(transform.position, 1);

            // The dash animation is skipped while carrying an item, but the speed boost still
            // applies.
            if (!itemHolding)
            {
                animator.SetBool("isDashing", true);
            }
        }
        
        // ---Camera---
        float turnAmount = Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime;
        // The pivot turns around the mesh and the mesh turns around the player, both about world
        // up by the same angle, so they stay aligned.
        cameraRotation.transform.RotateAround(meshRef.transform.position, Vector3.up, turnAmount);
        meshRef.transform.RotateAround(transform.position, Vector3.up, turnAmount);
        
        // Update zoom value based on scroll wheel input
        zoomLevel -= Input.GetAxis("Mouse ScrollWheel") * zoomSensitivity;
        // Clamp the zoomValue between 0 and MaxZoom
        zoomLevel = Mathf.Clamp(zoomLevel, minZoom, maxZoom);
        // Calculate the new camera position
        
        Vector3 cameraPosition = Vector3.zero;
        // Height follows zoomCurve between minHeight and maxHeight; for example, a curve value of
        // 0.5 gives 0.5 * 1.2 + 0.5 = 1.1.
        cameraPosition.y = zoomCurve.Evaluate(zoomLevel) * (maxHeight - minHeight) + minHeight;
        // Distance is linear in the zoom level; with the defaults, zoom 1 gives -1.6 and zoom 0
        // gives -0.5. Scrolling up lowers the zoom level and so moves the camera closer.
        cameraPosition.z = (zoomLevel * (maxDistance - minDistance)  + minDistance);
        
        mainCamera.transform.localPosition = cameraPosition;
        mainCamera.transform.LookAt(cameraLookAtPoint.transform);
        
        // ---Interactions---
        if (Input.GetKey(KeyCode.Q) && itemHolding)
        {
            // Q is read with GetKey rather than GetKeyDown, but it acts only while an item is
            // held; the item is pushed along the pivot's forward.
            itemHolding.ItemPlacedOrDropped();
            itemHolding.DropItem(cameraRotation.transform);
            itemHolding = null;

            audioManager.PlayDrop(transform.position, 0);
        }

        // Since && binds before ||, either E or F pressed with a selection counts. A goal takes
        // the held item, furniture with no holder type starts being destroyed, and any other
        // furniture gives up its item.
        if (Input.GetKeyDown(KeyCode.E) && interactable || Input.GetKeyDown(KeyCode.F) && interactable)
        {
            if (interactable.interactableType == Utils.InteractableType.Goal && itemHolding)
            {
                // The item stays in hand whatever SubmitTaskItem returns.
                TaskManager.Get().SubmitTaskItem(itemHolding.itemType);
            }
            else if (interactable.itemTypeHolder == Utils.ItemType.None)
            {
                interactable.StartDestroying();
            }
            else
            {
                // These early returns end Update for this frame, which also skips the key-release
                // check below.
                if (!interactable.item)
                {
                    // if interactable doesn't have an item
                    return;
                }

                if (itemHolding)
                {
                    // return if player already is holding an item
                    return;
                }

                itemHolding = interactable.item;
                itemHolding.MoveItemToParent(transform, meshRef.transform.position);
                // Clearing the furniture's item means it cannot be taken a second time.
                interactable.item = null;
                
                audioManager.PlayPickup(transform.position, 0);
            }
        }

        if (Input.GetKeyUp(KeyCode.E) && interactable || Input.GetKeyUp(KeyCode.F) && interactable)
        {
            // Releasing E or F stops any destruction in progress on the selection.
            interactable.StopDestroying();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Sabotage Items
        if (other.gameObject.layer == LayerMask.NameToLayer("Interactable"))
        {
            Furniture furniture = other.gameObject.GetComponent<Furniture>();
            
            // Only furniture, item holders and goals join the in-range list; other interactable
            // types are ignored.
            if (furniture.interactableType != Utils.InteractableType.Furniture && furniture.interactableType != Utils.InteractableType.ItemHolder && furniture.interactableType != Utils.InteractableType.Goal)
            {
                return;
            }

            if (!activeFurnitureTriggers.Contains(furniture))
            {
                activeFurnitureTriggers.Add(furniture);
            }
            
            SetClosestFurnitureAsInteractable();
        }

        
        // Pickup Items
        if (other.gameObject.layer == LayerMask.NameToLayer("ItemBase"))
        {
            // A parented item, such as one already carried, is ignored.
            if (other.transform.parent)
            {
                return;
            }
            
            if (itemHolding == null)
            {
                // Walking into a loose item picks it up at once if the player's hands are empty.
                itemHolding = other.GetComponent<Item>();
                itemHolding.MoveItemToParent(transform, meshRef.transform.position);
                audioManager.PlayPickup(transform.position, 0);
            }
            else
            {
                Debug.Log("Player already has an item");
            }
        }
    }

    private void SetClosestFurnitureAsInteractable()
    {
        if (activeFurnitureTriggers.Count == 0)
        {
            return;
        }
        
        Furniture selectedFurniture = activeFurnitureTriggers[0];
        // Distance is measured to each furniture's itemSpawnPosition, not to its own position.
        var shortestDist = Vector3.Distance(selectedFurniture.itemSpawnPosition.position, transform.position);

        foreach (Furniture furniture in activeFurnitureTriggers)
        {
            var itemDist = Vector3.Distance(furniture.itemSpawnPosition.position, transform.position);
            
            if (itemDist < shortestDist)
            {
                selectedFurniture = furniture;
                shortestDist = itemDist;
            }
        }

        // Switching to other furniture stops destruction on the previous one and hides its canvas.
        if (interactable && interactable != selectedFurniture)
        {
            interactable.StopDestroying();
            interactable.canvas.enabled = false;
            interactable = null;
        }
        
        interactable = selectedFurniture;

        // The canvas shows only for plain furniture with no holder type, the kind that E or F
        // starts destroying.
        if (interactable.interactableType == Utils.InteractableType.Furniture && interactable.itemTypeHolder == Utils.ItemType.None)
        {
            interactable.canvas.enabled = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Interactable"))
        {
            Furniture furniture = other.gameObject.GetComponent<Furniture>();

            if (activeFurnitureTriggers.Contains(furniture))
            {
                activeFurnitureTriggers.Remove(furniture);
            }
            
            // Leaving any interactable trigger clears the current selection, even if other
            // furniture is still in range; the next FixedUpdate selects again from the remaining
            // list.
            if (!interactable)
                {
                    return;
                }

            interactable.StopDestroying();
            interactable.canvas.enabled = false;
            interactable = null;
        }
    }
}
