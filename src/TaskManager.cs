/*
 * Builds the list of item types the player must deliver and shows it on a task board. Awake picks
 * a random number of distinct types from the item prefabs known to ItemManager, then writes the
 * board. A matching submission removes its type, rewrites the board and plays particles and a
 * sound. When the list is empty, writing the board triggers the win screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class TaskManager : MonoBehaviour
{
    public List<AudioClip> completeTaskSFX = new List<AudioClip>();
    /// <summary>
    /// x and y are the inclusive lower and upper bounds for the task count, truncated to whole
    /// numbers.
    /// </summary>
    public Vector2 taskAmountRange;
    public List<Utils.ItemType> taskItems = new List<Utils.ItemType>();
    public TextMeshProUGUI taskBoardTextMeshPro;
    public ParticleSystem itemInsertParticles;
    
    private ItemManager itemManager;
    private UiManager uiManager;
    private AudioManager audioManager;
    private static TaskManager instance;
    
    public static TaskManager Get()
    {
        if (instance == null)
        {
            instance = (TaskManager)FindObjectOfType(typeof(TaskManager));
        }
        return instance;
    }
    private void Awake()
    {
        itemManager = ItemManager.Get();
        uiManager = UiManager.Get();
        audioManager = AudioManager.Get();
        GenerateNewTasks();
        GenerateTaskBoardText();
    }

    public bool SubmitTaskItem(Utils.ItemType type)
    {
        // Only one matching entry is removed per submission; a type not in the list returns false
        // and changes nothing.
        if (taskItems.Contains(type))
        {
            taskItems.Remove(type);
            GenerateTaskBoardText();
            itemInsertParticles.Play();
            
            if (completeTaskSFX.Count > 0)
            {
                // A random completion clip plays, but only when at least one clip is set.
                audioManager.PlayOneShotAtPosition(transform.position,completeTaskSFX[UnityEngine.Random.Range(0, completeTaskSFX.Count)]);
            }
            
            return true;
        }

        return false;
    }

    public void GenerateTaskBoardText()
    {
        string taskText = "";
        
        // When the list is empty, the board also calls WinGame, which ignores repeat calls once
        // the game is over.
        if (taskItems.Count > 0)
        {
            taskText = "Find items to unlock safe\n";
            foreach (Utils.ItemType item in taskItems)
            {
                taskText += " > " + GetFormattedEnumName(item) + "\n";
            }
        }
        else
        {
            taskText = "All tasks completed!";
            uiManager.WinGame();
        }
        
        taskBoardTextMeshPro.text = taskText;
    }
    
    private void GenerateNewTasks()
    {
        // The integer Range excludes its upper bound, hence the +1; for example, the range (2, 4)
        // yields 2, 3 or 4.
        int taskAmount = UnityEngine.Random.Range((int)taskAmountRange.x, (int)taskAmountRange.y + 1);

        if (taskAmount > itemManager.availableItemsList.Count)
        {
            Debug.LogError($"There should be at least the same amount of items ({itemManager.availableItemsList.Count}) and tasks ({taskAmount})");
            return;
        }

        // Reads each prefab's Item component for its type; the same type can appear more than once
        // here.
        List<Utils.ItemType> itemList = itemManager.availableItemsList.Select(o => o.GetComponent<Item>().itemType).ToList();
        
        // Draws without replacement and skips types already chosen, so when the pool runs out the
        // list can end up shorter than taskAmount.
        while (taskItems.Count < taskAmount && itemList.Count > 0)
        {
            Utils.ItemType item = itemList[UnityEngine.Random.Range(0, itemList.Count)];
            itemList.Remove(item);
            
            if (!taskItems.Contains(item))
            {
                taskItems.Add(item);
            }
        }
    }
    
    private string GetFormattedEnumName(Utils.ItemType type)
    {
        // The regex puts a space before each capital letter that isn't at the start; for example,
        // a name like RedKey becomes "Red Key".
        string stringName = type.ToString();
        
        // Add spaces before each uppercase letter (if not the first letter)
        return System.Text.RegularExpressions.Regex.Replace(stringName, "(?<!^)([A-Z])", " $1");
    }
}
