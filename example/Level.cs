// Builds, from the game's own classes, the level scene that Unity would load, wired as the scene wires it.
using System.Collections.Generic;
using System.Reflection;
using Ai;
using Furnitures;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Level is static and keeps no state of its own: SceneManager holds Build as the code for scene 0,
/// so each later LoadScene(0) builds a fresh copy of every object below.
/// </summary>
public static class Level
{
    // Registers the level as scene 0 and loads it; its objects Awake and Start in the first frame.
    public static void Load()
    {
        SceneManager.RegisterScene(0, Build);
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Runs inside SceneManager.LoadScene after PlayerLoop.Unload has marked the previous objects
    /// destroyed. Program's "exit" command and every test's constructor bring it back here. It only
    /// creates objects and sets the references the game's components read. No Awake, Start or
    /// Update runs until the next PlayerLoop.Frame.
    /// </summary>
    private static void Build()
    {
        var audio = new GameObject("AudioManager");
        var audioManager = audio.AddComponent<AudioManager>();
        // Private fields count as well as public ones. Each AudioSource field gets its own source
        // on this object, and each AudioClip field gets a silent clip named after the field. The
        // audio log line then carries that field's name, which is what GameTests' Heard counts.
        // Fields of any other type are left untouched.
        foreach (FieldInfo field in typeof(AudioManager).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (field.FieldType == typeof(AudioSource))
            {
                field.SetValue(audioManager, audio.AddComponent<AudioSource>());
            }
            else if (field.FieldType == typeof(AudioClip))
            {
                field.SetValue(audioManager, Clip(field.Name));
            }
        }

        var ui = new GameObject("UiManager").AddComponent<UiManager>();
        // Each control and panel hangs under the UiManager object. The panels start inactive,
        // because Panel deactivates them.
        ui.visibilityMeter = Node("VisibilityMeter", Vector3.zero, ui.transform).AddComponent<Slider>();
        ui.pauseMenuPanel = Panel("PauseMenuPanel", ui.transform);
        ui.winPanel = Panel("WinPanel", ui.transform);
        ui.losePanel = Panel("LosePanel", ui.transform);
        ui.audioSliderRef = Node("AudioSlider", Vector3.zero, ui.transform).AddComponent<Slider>();
        // The listeners are added in code, so setting a slider's value from Program or a test runs
        // the same handlers as dragging it. GameTests expects AudioListener.volume to become the
        // slider value squared, so 0.5 gives 0.25.
        ui.audioSliderRef.onValueChanged.AddListener(ui.OnValueChangedAudio);
        ui.dpiSliderRef = Node("DPISlider", Vector3.zero, ui.transform).AddComponent<Slider>();
        // The sensitivity slider spans 100 to 2000; the 800 that GameTests sets lies inside it.
        ui.dpiSliderRef.maxValue = 2000;
        ui.dpiSliderRef.minValue = 100;
        ui.dpiSliderRef.onValueChanged.AddListener(ui.OnValueChangedDPI);

        var itemManager = new GameObject("ItemManager").AddComponent<ItemManager>();
        // Prefabs are assets, not live scene objects: they wait under an inactive holder.
        Transform prefabs = Panel("Prefabs", null).transform;
        // One prefab for each of the four item types, in this order. GameTests compares the item
        // types handed out at level start with this list. It also cuts the list to its first
        // entry, KeyCard, to provoke the distribution error.
        foreach (ItemType itemType in new[] { ItemType.KeyCard, ItemType.Crowbar, ItemType.VideoCamera, ItemType.Screwdriver })
        {
            GameObject prefab = Node(itemType.ToString(), Vector3.zero, prefabs);
            // EnemyAi.itemLayerMask is built from the same "ItemBase" name, so an item prefab on
            // any other layer would fall outside that mask.
            prefab.layer = LayerMask.NameToLayer("ItemBase");
            var item = prefab.AddComponent<Item>();
            item.interactableType = InteractableType.Item;
            item.itemType = itemType;
            prefab.AddComponent<Animator>();
            prefab.AddComponent<Rigidbody>();
            AddTrigger(prefab, 0.3f);
            itemManager.availableItemsList.Add(prefab);
        }
        new GameObject("DoorManager").AddComponent<DoorManager>();

        // Rooms are added in build order: Living Room, Office, Vault. The same list goes to
        // LevelManager, paired with one spawn point per room.
        var rooms = new List<Transform>();
        Transform livingRoom = Room("Living Room", rooms);
        // Piece gives only the Furniture kind canSpawnItem. That makes Sofa, Cabinet, Desk and
        // Server Rack the four spawners, one for each item prefab.
        Piece("Sofa", InteractableType.Furniture, livingRoom, -3, 0).breakSoundType = BreakSoundType.WoodBreak;
        Piece("Cabinet", InteractableType.Furniture, livingRoom, 3, 0).breakSoundType = BreakSoundType.WoodGlass;
        Piece("KeyCard Holder", InteractableType.ItemHolder, livingRoom, -3, 4).itemTypeHolder = ItemType.KeyCard;
        Piece("Crowbar Holder", InteractableType.ItemHolder, livingRoom, 3, 4).itemTypeHolder = ItemType.Crowbar;
        // The living-room door keeps its interactions enabled; GameTests picks exactly this door
        // by looking for disableDoorInteractions being false.
        AddDoor("Door", livingRoom, false);

        Transform office = Room("Office", rooms);
        Piece("Desk", InteractableType.Furniture, office, -3, 0).breakSoundType = BreakSoundType.MetalGlass;
        Piece("Server Rack", InteractableType.Furniture, office, 3, 0).breakSoundType = BreakSoundType.AlienBreakNoise;
        Piece("VideoCamera Holder", InteractableType.ItemHolder, office, -3, 4).itemTypeHolder = ItemType.VideoCamera;
        AddDoor("Locked Door", office, true);

        Transform vault = Room("Vault", rooms);
        Piece("Screwdriver Holder", InteractableType.ItemHolder, vault, 3, 4).itemTypeHolder = ItemType.Screwdriver;
        // The Safe is a Goal piece, so canSpawnItem stays false. Its TaskManager sits on the same
        // object, and the task board text floats 2 units above it.
        var taskManager = Piece("Safe", InteractableType.Goal, vault, 0, 0).gameObject.AddComponent<TaskManager>();
        // GameTests expects a task count from 2 to 3 inclusive, all of them different item types.
        taskManager.taskAmountRange = new Vector2(2, 3);
        taskManager.taskBoardTextMeshPro = Node("TaskBoard", new Vector3(0, 2, 0), taskManager.transform).AddComponent<TextMeshProUGUI>();
        taskManager.itemInsertParticles = taskManager.gameObject.AddComponent<ParticleSystem>();
        taskManager.completeTaskSFX.Add(Clip("complete_task_1"));

        var levelManager = new GameObject("LevelManager").AddComponent<LevelManager>();
        levelManager.navMeshSurface = levelManager.gameObject.AddComponent<NavMeshSurface>();
        levelManager.roomList = rooms;
        levelManager.roomSpawnPointList = new List<Transform>();
        for (int i = 0; i < rooms.Count; i++)
        {
            // The spawn points land at x = 12 × room index, z = 10: (0,0,10), (12,0,10) and
            // (24,0,10). They sit at the root, not under the rooms, and GameTests expects the
            // rooms to end up on these positions.
            levelManager.roomSpawnPointList.Add(Node("Room Spawn Point", new Vector3(12 * i, 0, 10), null).transform);
        }

        GameObject player = Node("Player", new Vector3(6, 0, 2), null);
        var playerController = player.AddComponent<PlayerController>();
        player.AddComponent<Rigidbody>();
        player.AddComponent<Animator>();
        // AddTrigger makes the sphere a trigger, so this line turns it back into a solid 0.4 body
        // for the player.
        AddTrigger(player, 0.4f).isTrigger = false;
        playerController.meshRef = Node("Mesh", Vector3.zero, player.transform);
        playerController.cameraRotation = Node("CameraRotation", Vector3.zero, player.transform);
        // The camera sits under CameraRotation, under Player; GameTests reads its local position
        // through Camera.main after a zoom.
        Node("Main Camera", Vector3.zero, playerController.cameraRotation.transform).AddComponent<Camera>();
        playerController.cameraLookAtPoint = Node("CameraLookAtPoint", new Vector3(0, 1, 0), player.transform);
        // The dash indicator is parented under the UI, not under the player.
        playerController.dashIndicator = Node("DashIndicator", Vector3.zero, ui.transform).AddComponent<Image>();
        playerController.dashParticles = player.AddComponent<ParticleSystem>();
        playerController.zoomCurve = AnimationCurve.Linear(0, 0, 1, 1);

        // The enemy starts at (18,0,2), 12 units along x from the player's (6,0,2).
        GameObject enemy = Node("Enemy", new Vector3(18, 0, 2), null);
        enemy.AddComponent<NavMeshAgent>();
        var enemyAi = enemy.AddComponent<EnemyAi>();
        enemyAi.meshRef = Node("Mesh", Vector3.zero, enemy.transform).transform;
        // The idle target is a root object at the origin; GameTests expects its y to stay 0 even
        // when frames run with the LevelManager inactive.
        enemyAi.enemyAiIdleTargetTransform = Node("Enemy Idle Target", Vector3.zero, null).transform;
        enemyAi.itemLayerMask = LayerMask.GetMask("ItemBase");
    }

    // A blank placeholder for missing art: eight seconds of silence.
    private static AudioClip Clip(string name) => AudioClip.Create(name, 8 * 44100, 1, 44100, false);

    /// <summary>
    /// Setting localPosition after SetParent makes the position relative to the parent. With a null
    /// parent the node stays at the root, so the position is a world position.
    /// </summary>
    private static GameObject Node(string name, Vector3 localPosition, Transform parent)
    {
        var node = new GameObject(name);
        node.transform.SetParent(parent);
        node.transform.localPosition = localPosition;
        return node;
    }

    /// <summary>
    /// Because the panel is inactive, PlayerLoop.Live skips it and everything beneath it. Their
    /// behaviours get no Awake, Start or Update until they are activated.
    /// </summary>
    private static GameObject Panel(string name, Transform parent)
    {
        GameObject panel = Node(name, Vector3.zero, parent);
        panel.SetActive(false);
        return panel;
    }

    /// <summary>
    /// Returns the collider so a caller can change it further, as the player does when it makes its
    /// sphere solid.
    /// </summary>
    private static SphereCollider AddTrigger(GameObject owner, float radius)
    {
        var collider = owner.AddComponent<SphereCollider>();
        collider.radius = radius;
        collider.isTrigger = true;
        return collider;
    }

    /// <summary>
    /// The room is a root object at the origin, and the same transform is recorded in rooms.
    /// </summary>
    private static Transform Room(string name, List<Transform> rooms)
    {
        Transform room = Node(name, Vector3.zero, null).transform;
        rooms.Add(room);
        return room;
    }

    /// <summary>
    /// x and z are local to the room. The 1.5 trigger radius is why GameTests counts a player
    /// standing 1 unit to the side as within reach. The item spawn point sits 0.8 above the piece.
    /// </summary>
    private static Furniture Piece(string name, InteractableType interactableType, Transform room, float x, float z)
    {
        GameObject piece = Node(name, new Vector3(x, 0, z), room);
        piece.layer = LayerMask.NameToLayer("Interactable");
        AddTrigger(piece, 1.5f);
        var furniture = piece.AddComponent<Furniture>();
        furniture.interactableType = interactableType;
        furniture.canSpawnItem = interactableType == InteractableType.Furniture;
        furniture.itemSpawnPosition = Node("Item Spawn Position", new Vector3(0, 0.8f, 0), piece.transform).transform;
        // GameTests expects this canvas to be enabled while the player is in reach and disabled
        // after the player leaves.
        furniture.canvas = piece.AddComponent<Canvas>();
        return furniture;
    }

    private static void AddDoor(string name, Transform room, bool disableDoorInteractions)
    {
        // The door stands 4 units toward −z in its room, and its navigation target sits a further
        // 1.5 units along the door's own −z.
        var door = Node(name, new Vector3(0, 0, -4), room).AddComponent<Door>();
        door.interactableType = InteractableType.Door;
        door.disableDoorInteractions = disableDoorInteractions;
        // The animator starts disabled; GameTests expects it to be enabled once the enemy has
        // opened the door.
        door.gameObject.AddComponent<Animator>().enabled = false;
        door.navigationTarget = Node("Navigation Target", new Vector3(0, 0, -1.5f), door.transform).transform;
    }
}
