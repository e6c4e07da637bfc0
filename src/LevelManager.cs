/*
 * Builds the level at startup. Awake moves a random room onto each spawn point; Start then
 * distributes items and bakes the navigation mesh over the rooms already placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.AI.Navigation;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    [Header("Scene References")]
    public NavMeshSurface navMeshSurface;
    public List<Transform> roomList;
    public List<Transform> roomSpawnPointList;

    private ItemManager itemManager;

    private void Awake()
    {
        itemManager = ItemManager.Get();
        PlaceRooms();
    }

    private void Start()
    {
        itemManager.DistributeItems();
        BakeNavMesh();
    }

    private void PlaceRooms()
    {
        foreach (Transform spawnPoint in roomSpawnPointList)
        {
            Transform room = roomList[UnityEngine.Random.Range(0, roomList.Count)];
            room.transform.position = spawnPoint.position;
            room.transform.rotation = spawnPoint.rotation;
            // Removing the placed room means no room is used twice; for example, three rooms and
            // two spawn points leave one room where it was.
            roomList.Remove(room);
        }
    }

    private void BakeNavMesh()
    {
        navMeshSurface.BuildNavMesh();
    }
}
