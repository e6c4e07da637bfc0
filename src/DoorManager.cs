/*
 * Picks registered doors at random, one every 30 seconds, and moves each into the public list of
 * doors that can now be opened. Opening a door takes it off that list again. Doors register in
 * their Awake, which runs before this Start reads the count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoorManager : MonoBehaviour
{
    [HideInInspector]
    public List<Door> doorsToOpenList = new List<Door>();
    
    private static DoorManager instance;
    private List<Door> doorList = new List<Door>();
    
    public static DoorManager Get()
    {
        if (instance == null)
        {
            instance = (DoorManager)FindObjectOfType(typeof(DoorManager));
        }
        return instance;
    }
    
    private void Start()
    {
        StartCoroutine(OpenDoor());
    }

    public void RegisterDoor(Door door)
    {
        doorList.Add(door);
    }

    public void RegisterDoorAsOpen(Door door)
    {
        doorsToOpenList.Remove(door);
    }

    private void RegisterDoorToOpenRandom()
    {
        Door door = doorList[UnityEngine.Random.Range(0, doorList.Count)];
        doorsToOpenList.Add(door);
        doorList.Remove(door);
    }
    
    private IEnumerator OpenDoor()
    {
        // The count is read once, so the coroutine moves exactly this many doors, one per wait.
        int doorsToOpen = doorList.Count;

        while (doorsToOpen > 0)
        {
            yield return new WaitForSeconds(30);
            RegisterDoorToOpenRandom();
            doorsToOpen -= 1;
        }
        
        Debug.Log("All doors can now be opened!");
    }
}
