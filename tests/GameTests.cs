/*
 * These xUnit tests play the level that Level builds, driving it the way a player would: they hold
 * keys, set axes and step PlayerLoop one frame of 0.02 s at a time, then read the game's objects
 * and everything printed to the console. xUnit makes a fresh class instance for each test, so the
 * constructor reloads the scene and resets the static time scale, keys and random seed before
 * every test. Parallel runs are disabled because the console, Time, Input and PlayerLoop are
 * shared static state. Heard counts the audio lines that the audio code prints for each sound
 * started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ai;
using Furnitures;
using UnityEngine;
using UnityEngine.AI;
using Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the example's level, drives it with keys and frames, and reads the game's objects and its log.
public class GameTests
{
    /// <summary>
    /// Collects all console output for the current test, including the audio lines and the game's
    /// log messages.
    /// </summary>
    private readonly StringWriter log = new StringWriter();

    public GameTests()
    {
        Console.SetOut(log);
        // The win, lose and pause tests leave the time scale at 0, and Time is static, so it must
        // be reset here.
        Time.timeScale = 1;
        Input.SetKeys();
        // Seed 1 makes item placement and task choice the same on every run.
        UnityEngine.Random.InitState(1);
        Level.Load();
    }

    private static PlayerController Player => PlayerController.Get();
    private static EnemyAi Enemy => UnityEngine.Object.FindObjectsOfType<EnemyAi>()[0];
    /// <summary>
    /// Picks the first furniture holding an item at the moment of the call. After TakeOut empties
    /// it, the next call returns another piece, as in the test that takes two items out.
    /// </summary>
    private static Furniture FurnitureWithItem => ItemManager.Get().furnitureList.First(f => f.item);

    private static Furniture HolderFor(ItemType itemType) => ItemManager.Get().GetFurnitureItemHolderPositionForItem(itemType).GetComponent<Furniture>();

    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame();
        }
    }

    /// <summary>
    /// Releases every key afterwards, so the frame after the hold sees GetKeyUp.
    /// </summary>
    private static void Hold(int frames, params KeyCode[] keys)
    {
        Input.SetKeys(keys);
        Frames(frames);
        Input.SetKeys();
    }

    /// <summary>
    /// One frame down and one frame up, so GetKeyDown fires exactly once and a later Press counts
    /// as a new press.
    /// </summary>
    private static void Press(KeyCode key)
    {
        Hold(1, key);
        Frames(1);
    }

    /// <summary>
    /// The frame lets the player's trigger contacts and its reach update at the new spot.
    /// </summary>
    private static void StandAt(Vector3 position)
    {
        Player.transform.position = position;
        Frames(1);
    }

    /// <summary>
    /// Puts the item in the player's hand directly, skipping the pickup path.
    /// </summary>
    private static void Give(Item item)
    {
        item.MoveItemToParent(Player.transform, Player.transform.position);
        Player.itemHolding = item;
    }

    /// <summary>
    /// Only clears the furniture's reference; the item stays parented until a caller moves or drops
    /// it.
    /// </summary>
    private static Item TakeOut(Furniture furniture)
    {
        Item item = furniture.item;
        furniture.item = null;
        return item;
    }

    /// <summary>
    /// The \b stops "break_1" from also counting "break_10".
    /// </summary>
    private int Heard(string sound) => Regex.Matches(log.ToString(), $"audio: {sound}\\b").Count;

    [Fact]
    public void LevelStartPlacesRoomsHandsOutItemsAndWritesTheTaskBoard()
    {
        List<Transform> spawnPoints = UnityEngine.Object.FindObjectsOfType<LevelManager>()[0].roomSpawnPointList;
        Frames(1);

        var rooms = UnityEngine.Object.FindObjectsOfType<Furniture>().Select(f => f.transform.parent).Distinct();
        // Rooms and spawn points are compared as sorted position strings, so each room must stand
        // on some spawn point, in any order.
        Assert.Equal(spawnPoints.Select(p => p.position.ToString()).OrderBy(p => p), rooms.Select(r => r.position.ToString()).OrderBy(p => p));

        ItemManager items = ItemManager.Get();
        var filled = items.furnitureList.Where(f => f.item).ToList();
        Assert.All(filled, f => Assert.True(f.canSpawnItem && f.item.transform.parent == f.itemSpawnPosition));
        Assert.Equal(items.availableItemsList.Select(p => p.GetComponent<Item>().itemType).OrderBy(t => t), filled.Select(f => f.item.itemType).OrderBy(t => t));
        Assert.True(NavMesh.CalculatePath(Vector3.zero, Vector3.forward, NavMesh.AllAreas, new NavMeshPath()));

        TaskManager tasks = TaskManager.Get();
        var names = new Dictionary<ItemType, string> { [ItemType.KeyCard] = "Key Card", [ItemType.Crowbar] = "Crowbar", [ItemType.VideoCamera] = "Video Camera", [ItemType.Screwdriver] = "Screwdriver" };
        Assert.InRange(tasks.taskItems.Count, 2, 3);
        Assert.Equal(tasks.taskItems.Count, tasks.taskItems.Distinct().Count());
        // For tasks [Crowbar, KeyCard] the expected board reads "Find items to unlock safe\n >
        // Crowbar\n > Key Card\n".
        Assert.Equal("Find items to unlock safe\n" + string.Concat(tasks.taskItems.Select(t => $" > {names[t]}\n")), tasks.taskBoardTextMeshPro.text);

        Assert.Equal(1, Heard("missionStart_1"));
        Assert.Equal(1, Heard("mainLoopCut"));
        UiManager ui = UiManager.Get();
        Assert.Equal(ui.audioSliderRef.value * ui.audioSliderRef.value, AudioListener.volume);
        Assert.Equal(ui.dpiSliderRef.value, Player.mouseSensitivity);
    }

    [Fact]
    public void PlayerMovesRelativeToTheCameraTurnsZoomsAndDashes()
    {
        Frames(1);
        Enemy.gameObject.SetActive(false);
        Transform player = Player.transform;
        Vector3 start = player.position;
        // W for 25 frames and S for 10 leave 15 net frames forward, and D 25 with A 10 leave 15 to
        // the right. At 0.07 per frame, both come to 1.05.
        Hold(25, KeyCode.W);
        Hold(25, KeyCode.D);
        Hold(10, KeyCode.A);
        Hold(10, KeyCode.S);
        Assert.Equal((start + new Vector3(1.05f, 0, 1.05f)).ToString(), player.position.ToString());

        // Chosen so that one frame turns the view by 90°: value × sensitivity × 0.02 = 90. After
        // that, W walks along +x: 25 frames × 0.07 = 1.75.
        Input.SetAxis("Mouse X", 90 / (Player.mouseSensitivity * Time.fixedDeltaTime));
        Frames(1);
        Input.SetAxis("Mouse X", 0);
        start = player.position;
        Hold(25, KeyCode.W);
        Assert.Equal((start + new Vector3(1.75f, 0, 0)).ToString(), player.position.ToString());

        Input.SetAxis("Mouse ScrollWheel", 0.5f);
        Frames(1);
        Input.SetAxis("Mouse ScrollWheel", 0);
        Assert.Equal(new Vector3(0, 1.1f, -1.05f).ToString(), Camera.main.transform.localPosition.ToString());

        start = player.position;
        Hold(16, KeyCode.W, KeyCode.LeftShift);
        // Sixteen frames with shift held: the first moves 0.07 and the next 15 move 0.13 each,
        // 2.02 in all, checked to 3 decimals.
        Assert.Equal(0.07f + 15 * 0.13f, Vector3.Distance(start, player.position), 3);
        Assert.InRange(Player.dashIndicator.fillAmount, 0.9f, 0.99f);
        // 250 frames are 5 s, after which the indicator is expected to be empty.
        Frames(250);
        Assert.Equal(0, Player.dashIndicator.fillAmount);
    }

    [Fact]
    public void HoldingEInAFurnituresTriggerBreaksItAndFreesItsItem()
    {
        Frames(1);
        Enemy.gameObject.SetActive(false);
        Furniture furniture = FurnitureWithItem;
        Item item = furniture.item;
        Vector3 beside = furniture.transform.position + new Vector3(1, 0, 0);
        StandAt(beside);
        Assert.Equal(furniture, Player.interactable);
        Assert.True(furniture.canvas.enabled);

        // 50 frames, or 1 s, of E take health down to between 0.6 and 0.7 without finishing the
        // break.
        Hold(50, KeyCode.E);
        Assert.InRange(furniture.currentHealth, 0.6f, 0.7f);
        Frames(1);
        Assert.False(furniture.isDestroying);

        // Walking away while E is still held must stop the break, hide the canvas and clear the
        // player's reach.
        Input.SetKeys(KeyCode.E);
        Frames(10);
        StandAt(new Vector3(-30, 0, -30));
        Input.SetKeys();
        Assert.False(furniture.isDestroying);
        Assert.False(furniture.canvas.enabled);
        Assert.True(Player.interactable == null);

        StandAt(beside);
        // 200 frames, or 4 s, finish the break: health 0, exactly one break sound named by the
        // sound type plus 1, and the item is left at the root.
        Hold(200, KeyCode.E);
        Assert.Equal(0, furniture.currentHealth);
        Assert.Equal(1, Heard($"break_{(int)furniture.breakSoundType + 1}"));
        Assert.True(furniture.item == null && item.transform.parent == null);
    }

    [Fact]
    public void PlayerPicksUpLooseItemsTakesFromHoldersAndDropsThem()
    {
        Frames(1);
        Enemy.gameObject.SetActive(false);
        // Standing on an item still inside furniture must not pick it up.
        StandAt(FurnitureWithItem.item.transform.position);
        Assert.True(Player.itemHolding == null);

        Item loose = TakeOut(FurnitureWithItem);
        Item another = TakeOut(FurnitureWithItem);
        loose.DropItem(new Vector3(-20, 0, -20));
        another.DropItem(new Vector3(-20, 0, -18));
        // Starting at z = −21 and walking +z, the player reaches the item at −20 first and the one
        // at −18 second. It takes the first and logs a refusal for the second.
        StandAt(new Vector3(-20, 0, -21));
        Hold(60, KeyCode.W);
        Assert.Equal(loose, Player.itemHolding);
        Assert.Equal(Player.transform, loose.transform.parent);
        Assert.True(another.transform.parent == null);
        Assert.Contains("Player already has an item", log.ToString());

        Press(KeyCode.Q);
        Assert.True(Player.itemHolding == null && loose.transform.parent == null);
        Assert.Equal(1, Heard("drop_1"));

        Furniture holder = HolderFor(loose.itemType);
        StandAt(holder.transform.position);
        // The holder is empty here, so E takes nothing; once the item is placed in it, E takes the
        // item and clears the holder.
        Press(KeyCode.E);
        Assert.True(Player.itemHolding == null);
        holder.item = loose;
        loose.MoveItemToParent(holder.itemSpawnPosition, holder.itemSpawnPosition.position);
        Press(KeyCode.E);
        Assert.Equal(loose, Player.itemHolding);
        Assert.True(holder.item == null);
    }

    [Fact]
    public void HandingListedItemsToTheSafeTakesThemOffTheBoardAndTheLastOneWins()
    {
        Frames(1);
        Enemy.gameObject.SetActive(false);
        TaskManager tasks = TaskManager.Get();
        UiManager ui = UiManager.Get();
        Item[] items = UnityEngine.Object.FindObjectsOfType<Item>();
        StandAt(tasks.transform.position);

        // An item that is not on the task list is refused, so no particles play.
        Give(items.First(i => !tasks.taskItems.Contains(i.itemType)));
        Press(KeyCode.E);
        Assert.False(tasks.itemInsertParticles.isPlaying);
        int listed = tasks.taskItems.Count;

        Give(items.First(i => i.itemType == tasks.taskItems[0]));
        Press(KeyCode.E);
        Assert.Equal(listed - 1, tasks.taskItems.Count);
        Assert.Equal(listed - 1, tasks.taskBoardTextMeshPro.text.Split(" > ").Length - 1);
        Assert.True(tasks.itemInsertParticles.isPlaying);
        Assert.Equal(1, Heard("complete_task_1"));

        foreach (ItemType itemType in tasks.taskItems.ToList())
        {
            Give(items.First(i => i.itemType == itemType));
            Press(KeyCode.E);
        }
        // Handing over the last listed item wins: the win panel shows, time stops, and a later
        // Escape must not open the pause menu.
        Assert.Equal("All tasks completed!", tasks.taskBoardTextMeshPro.text);
        Assert.True(ui.winPanel.activeSelf);
        Assert.Equal(1, Heard("gameOver_win_1"));
        Assert.Equal(0, Time.timeScale);
        Press(KeyCode.Escape);
        Assert.False(ui.pauseMenuPanel.activeSelf);
    }

    [Fact]
    public void EnemyIdlesAroundAndRepairsDamagedFurniture()
    {
        GameObject levelManager = UnityEngine.Object.FindObjectsOfType<LevelManager>()[0].gameObject;
        levelManager.SetActive(false);
        // Runs on a worker thread with a 10 s limit, so a hang with the LevelManager inactive
        // fails this test instead of stalling the whole run.
        Assert.True(Task.Run(() => Frames(100)).Wait(TimeSpan.FromSeconds(10)), "the enemy hangs with no navmesh to idle on");
        Assert.Equal(0, Enemy.enemyAiIdleTargetTransform.position.y);
        levelManager.SetActive(true);
        Frames(1);
        Vector3 start = Enemy.transform.position;
        Frames(100);
        Assert.NotEqual(start.ToString(), Enemy.transform.position.ToString());

        Furniture furniture = FurnitureWithItem;
        furniture.currentHealth = 0.5f;
        // 1000 frames are 20 s, which the enemy is given to reach the furniture and bring its
        // health back to 1.
        Frames(1000);
        Assert.Equal(1, furniture.currentHealth);
    }

    [Fact]
    public void EnemyBringsALooseItemNearItBackToItsHolder()
    {
        Frames(1);
        Item item = TakeOut(FurnitureWithItem);
        // The item is dropped 2 units from the enemy, close enough for the enemy to notice it
        // within 100 frames.
        item.DropItem(Enemy.transform.position + new Vector3(2, 0, 0));
        Frames(100);
        Assert.Equal(item, Enemy.itemHolding);

        Furniture holder = HolderFor(item.itemType);
        Frames(1000);
        Assert.Equal(item, holder.item);
        Assert.Equal(holder.itemSpawnPosition, item.transform.parent);
    }

    [Fact]
    public void EnemyChasesAPlayerCarryingAnItemAndTakesIt()
    {
        Frames(1);
        Item item = TakeOut(FurnitureWithItem);
        Player.transform.position = Enemy.transform.position + new Vector3(3, 0, 0);
        Give(item);
        Frames(100);
        Assert.Equal(item, Enemy.itemHolding);
        Assert.True(Player.itemHolding == null);
        Assert.True(UiManager.Get().visibilityMeter.value > 0);
    }

    [Fact]
    public void EnemyChasesAPlayerBreakingFurniture()
    {
        Frames(1);
        Furniture furniture = FurnitureWithItem;
        Player.transform.position = furniture.transform.position + new Vector3(1, 0, 0);
        Enemy.transform.position = Player.transform.position + new Vector3(4, 0, 0);
        Hold(100, KeyCode.E);
        Assert.True(Vector3.Distance(Enemy.transform.position, Player.transform.position) <= 1);
        Assert.True(UiManager.Get().visibilityMeter.value > 0);
    }

    [Fact]
    public void DoorManagerFreesTheDoorAndTheEnemyOpensItOnce()
    {
        Frames(1);
        Door door = UnityEngine.Object.FindObjectsOfType<Door>().First(d => !d.disableDoorInteractions);
        // 1505 frames are about 30.1 s, after which the unlocked door is expected in the list of
        // doors to open; 750 more frames, or 15 s, leave the list empty.
        Frames(1505);
        Assert.Equal(new[] { door }, DoorManager.Get().doorsToOpenList);
        Assert.Contains("All doors can now be opened!", log.ToString());

        Frames(750);
        Assert.Empty(DoorManager.Get().doorsToOpenList);
        Assert.True(door.GetComponent<Animator>().enabled);
        door.Interact();
        // The whole log must hold exactly one door sound line, the one from this Interact call, at
        // volume 0.3.
        Assert.Matches(@"^audio: door_open_1 0\.3$", log.ToString().Split(Environment.NewLine).Single(l => l.StartsWith("audio: door")));
    }

    [Fact]
    public void AFullVisibilityMeterLosesTheGameOnce()
    {
        Frames(1);
        UiManager ui = UiManager.Get();
        // One change of 60 must not lose the game, but three must. The lose sound must play once,
        // and two later Escapes must leave the pause menu closed and time stopped.
        ui.ChangeVisibilityMeter(60);
        Assert.False(ui.losePanel.activeSelf);
        ui.ChangeVisibilityMeter(60);
        ui.ChangeVisibilityMeter(60);
        Assert.True(ui.losePanel.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(1, Heard("gameOver_lose_1"));
        Press(KeyCode.Escape);
        Press(KeyCode.Escape);
        Assert.False(ui.pauseMenuPanel.activeSelf);
        Assert.Equal(0, Time.timeScale);
    }

    [Fact]
    public void EscapePausesAndSettingsAreSavedAndKeptOnExit()
    {
        Frames(1);
        UiManager ui = UiManager.Get();
        Press(KeyCode.Escape);
        Assert.True(ui.pauseMenuPanel.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(1, Heard("ui_button_click_1"));
        Press(KeyCode.Escape);
        Assert.False(ui.pauseMenuPanel.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(1, Time.timeScale);

        // The settings must survive ExitGame: after the reload, the new UiManager shows the same
        // slider value and the player keeps sensitivity 800.
        ui.audioSliderRef.value = 0.5f;
        ui.dpiSliderRef.value = 800;
        Assert.Equal(0.25f, AudioListener.volume);
        Assert.Equal(800, Player.mouseSensitivity);
        Press(KeyCode.Escape);
        ui.ExitGame();
        Frames(1);
        Assert.Equal(1, Time.timeScale);
        Assert.NotSame(ui, UiManager.Get());
        Assert.Equal(0.5f, UiManager.Get().audioSliderRef.value);
        Assert.Equal(800, Player.mouseSensitivity);
    }

    [Fact]
    public void MusicLoopsAcrossItsSourcesAndSoundFamiliesPlayByIndex()
    {
        Frames(1);
        AudioManager audio = AudioManager.Get();
        AudioSource[] sources = UnityEngine.Object.FindObjectsOfType<AudioSource>();
        Assert.Equal("mainLoopCut", sources[0].clip.name);
        // 400 frames advance the audio clock 8 s, the length of every clip Level creates. By then
        // the first clip has run out, and the second source has started the wrapped loop.
        Frames(400);
        Assert.Equal("mainLoopWrapped", sources[1].clip.name);
        Assert.True(sources[0].isPlaying && sources[1].isPlaying);
        audio.StopMusic();
        Frames(60);
        Assert.False(sources[0].isPlaying || sources[1].isPlaying);

        audio.PlayBreak(3, 0.5f);
        audio.PlayDoorClose(Vector3.zero, 1);
        sources[2].volume = 0.5f;
        // PlayOneShot scales the source's 0.5 volume by 0.5, which gives the 0.25 on the logged
        // line. The index is one less than the number in the name, so 2 plays water_sfx_3 and 3
        // plays break_4.
        audio.PlayWaterSfx(sources[2], 2, 0.5f);
        Assert.Contains("audio: break_4 0.5", log.ToString());
        Assert.Equal(1, Heard("door_close_2"));
        Assert.Contains("audio: water_sfx_3 0.25", log.ToString());
        Assert.Throws<ArgumentOutOfRangeException>(() => audio.PlayBreak(4));
    }

    [Fact]
    public void MissingItemsOrFurnitureAreLoggedAsErrors()
    {
        ItemManager items = ItemManager.Get();
        // Leaving only the KeyCard prefab gives 1 item against 2 or 3 tasks, which must be logged
        // as an error.
        items.availableItemsList.RemoveRange(1, 3);
        Frames(1);
        Assert.Contains("Error: There should be at least the same amount of items (1) and tasks", log.ToString());

        int handedOut = UnityEngine.Object.FindObjectsOfType<Item>().Length;
        // Repeats the first prefab until the items outnumber the furniture. Redistributing must
        // then log an error and leave the count of items unchanged.
        while (items.availableItemsList.Count <= items.furnitureList.Count)
        {
            items.availableItemsList.Add(items.availableItemsList[0]);
        }
        items.DistributeItems();
        Assert.Contains("Error: There are more items available to distribute than furniture to use!", log.ToString());
        Assert.Equal(handedOut, UnityEngine.Object.FindObjectsOfType<Item>().Length);
    }
}
