/*
 * Drives a NavMesh enemy that repeatedly scores a set of competing tasks and walks toward the
 * winner's target. CheckForNextTask spreads the scoring over three frames, with each Evaluate
 * method writing a priority and target into its TaskEntry in taskPointsDict, then picks the
 * highest priority and hands it to SetTask. MoveToTaskTarget runs every frame, reading currentTask
 * and currentTaskTarget to steer the agent and, once within one unit of the target, perform the
 * task's action. Both coroutines start in Start and share only these fields and itemHolding.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Utils;
using Furnitures;

namespace Ai
{
    /// <summary>
    /// GetComponent in Awake depends on this attribute to guarantee the agent exists.
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    public class EnemyAi : MonoBehaviour
    {
        /// <summary>
        /// Limits the overlap sphere in EvaluateGetItem to these layers.
        /// </summary>
        public LayerMask itemLayerMask;
        [Header("Scene References")]
        public Transform enemyAiIdleTargetTransform;


        [Header("Prefab References")]
        public Transform meshRef;

        [Header("Settings")]
        public float rotationSpeed = 100f;
        public float itemCheckRadius = 3f;
        public float idleWalkRadius = 5f;
        public int idleWalkPointTries = 30;
        public float playerChaseDistance = 5f;
        public float timeBetweenTaskChecks = 1.5f;

        /// <summary>
        /// Units added to the visibility meter per second spent within one unit of the player on
        /// the chase task.
        /// </summary>
        public float playerVisibilityMeterChangeMultiplier = 10f;

        private EnemyAiTaskType currentTask;
        private Transform currentTaskTarget;
        /// <summary>
        /// Holds one scored entry per task type; Awake rebuilds it with Idle at 1 and the rest at
        /// 0, so Idle wins when nothing else scores.
        /// </summary>
        private Dictionary<EnemyAiTaskType, TaskEntry> taskPointsDict = new Dictionary<EnemyAiTaskType, TaskEntry>();


        private NavMeshAgent agent;
        private NavMeshPath navMeshPath;

        [HideInInspector]
        public Item itemHolding;
        private ItemManager itemManager;
        private DoorManager doorManager;
        private UiManager uiManager;
        private PlayerController playerController;

        private void Awake() 
        {
            itemManager = ItemManager.Get();
            doorManager = DoorManager.Get();
            uiManager = UiManager.Get();
            playerController = PlayerController.Get();

            // The NavMeshPath is reused by every idle path query rather than allocated per
            // attempt.
            agent = GetComponent<NavMeshAgent>();
            navMeshPath = new NavMeshPath();


            taskPointsDict = new Dictionary<EnemyAiTaskType, TaskEntry>()
            {
                { EnemyAiTaskType.Idle,  new TaskEntry(1) },
                { EnemyAiTaskType.Repair,  new TaskEntry(0) },
                { EnemyAiTaskType.OpenDoor,  new TaskEntry(0) },
                { EnemyAiTaskType.GetItem,  new TaskEntry(0) },
                { EnemyAiTaskType.TransportItem,  new TaskEntry(0) },
                { EnemyAiTaskType.ChasePlayer,  new TaskEntry(0) },
            };
        }

        private void Start() 
        {
            StartCoroutine(CheckForNextTask());
            StartCoroutine(MoveToTaskTarget());
        }

        private IEnumerator MoveToTaskTarget()
        {
            while(true)
            {
                // Waiting first means the loop runs once per frame even on iterations that
                // continue early.
                yield return null;

                if(currentTaskTarget == null) continue;
                agent.SetDestination(currentTaskTarget.position);
                
                // Actions only fire within one unit, and they repeat every frame while the enemy
                // stays there and the task is unchanged.
                if(Vector3.Distance(transform.position, currentTaskTarget.position) > 1) continue;

                if(currentTask != EnemyAiTaskType.Idle)
                {
                    var target = currentTaskTarget.GetComponent<Interactable>();
                    switch (currentTask)
                    {
                        case EnemyAiTaskType.Repair:
                            // Repair and door targets are child transforms, so the Interactable is
                            // looked up on their parent.
                            target = currentTaskTarget.parent.GetComponent<Interactable>();
                            ((Furniture)target).StartRepairing();
                            break;
                        case EnemyAiTaskType.OpenDoor:
                            target = currentTaskTarget.parent.GetComponent<Interactable>();
                            ((Door)target).Interact();
                            break;
                        case EnemyAiTaskType.GetItem:
                            itemHolding = (Item)target;
                            itemHolding.MoveItemToParent(transform, meshRef.position);
                            break;
                        case EnemyAiTaskType.TransportItem:
                            // Here continue restarts the outer loop, skipping FaceTarget until an
                            // item is held.
                            if(itemHolding == null) continue;
                            Furniture furniture = (Furniture)target;
                            itemHolding.MoveItemToParent(furniture.itemSpawnPosition, furniture.itemSpawnPosition.position);
                            furniture.item = itemHolding;
                            itemHolding = null;
                            break;
                        case EnemyAiTaskType.ChasePlayer:
                            // Scaling by deltaTime makes the change per second: with the default
                            // 10, one second near the player adds 10.
                            uiManager.ChangeVisibilityMeter(playerVisibilityMeterChangeMultiplier * Time.deltaTime);
                            if(playerController.itemHolding != null)
                            {
                                // An item already held is dropped first so the enemy carries only
                                // the player's item.
                                if(itemHolding)
                                {
                                    itemHolding.DropItem(transform);
                                    itemHolding = null;
                                }
                                playerController.itemHolding.MoveItemToParent(transform, meshRef.position);
                                itemHolding = playerController.itemHolding;
                                playerController.itemHolding = null;
                            }
                            break;
                        case EnemyAiTaskType.Idle:
                            break;
                    }

                    FaceTarget(currentTaskTarget.position);
                }
            }
        }

        private void FaceTarget(Vector3 destination)
        {
            // Skips turning while the agent is stopped, so LookRotation is never given a
            // stationary case.
            if(agent.velocity.sqrMagnitude < Mathf.Epsilon) return;
            

            Vector3 lookPos = destination - transform.position;
            // Zeroing y keeps the turn on the vertical axis only.
            lookPos.y = 0;
            Quaternion rotation = Quaternion.LookRotation(lookPos);
            // Slerp clamps its factor to 0..1, so a rotationSpeed of 1 or more snaps straight to
            // the look rotation.
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, rotationSpeed);
        }


        private IEnumerator CheckForNextTask()
        {
            while(true)
            {
                EvaluateRepair(taskPointsDict[EnemyAiTaskType.Repair]);
                EvaluateOpenDoor(taskPointsDict[EnemyAiTaskType.OpenDoor]);

                yield return null;
                
                EvaluateGetItem(taskPointsDict[EnemyAiTaskType.GetItem]);
                EvaluateTransportItem(taskPointsDict[EnemyAiTaskType.TransportItem]);

                yield return null; 

                EvaluateChasePlayer(taskPointsDict[EnemyAiTaskType.ChasePlayer]);

                // The strict comparison means a tie goes to whichever entry is enumerated later.
                var selectedTask = taskPointsDict.Aggregate((l, r) => l.Value.priority > r.Value.priority ? l : r).Key;

                // Idle gets a fresh random point only when it wins, so its target stays put
                // otherwise.
                if(selectedTask == EnemyAiTaskType.Idle)
                    EvaluateIdle(taskPointsDict[EnemyAiTaskType.Idle]);

                SetTask(selectedTask, taskPointsDict[selectedTask]);

                yield return new WaitForSeconds(timeBetweenTaskChecks);
            }
        }

        private void SetTask(EnemyAiTaskType taskType, TaskEntry taskEntry)
        {
            // Leaving repair stops the old furniture's repair, even when the new task is another
            // repair.
            if(currentTask == EnemyAiTaskType.Repair)
                currentTaskTarget.parent.GetComponent<Furniture>().StopRepairing();
            
            currentTask = taskType;
            currentTaskTarget = taskEntry.target;
        }

        private void EvaluateIdle(TaskEntry taskEntry)
        {
            Vector3 randomDirection = transform.position + UnityEngine.Random.insideUnitSphere * idleWalkRadius;
            randomDirection.y = 0;

            int tries = 0;
            // Re-rolls while no path is found; tries++ allows at most idleWalkPointTries re-rolls,
            // after which the last point is used regardless.
            while (!NavMesh.CalculatePath(transform.position, randomDirection, NavMesh.AllAreas, navMeshPath) && tries++ < idleWalkPointTries)
            {
                randomDirection = transform.position + UnityEngine.Random.insideUnitSphere * idleWalkRadius;
                randomDirection.y = 0;
            }

            enemyAiIdleTargetTransform.position = randomDirection;
            taskEntry.SetData(1, enemyAiIdleTargetTransform);
        }

        private void EvaluateRepair(TaskEntry taskEntry)
        {
            // Furniture with currentHealth below 1 counts as needing repair.
            var needsRepairFurniture = itemManager.furnitureList.FindAll(furniture => furniture.currentHealth < 1);

            if(needsRepairFurniture.Count == 0)
            {
                taskEntry.SetData(0, null);
                return;
            }

            var closestFurniture = needsRepairFurniture.OrderBy(furniture => Vector3.Distance(transform.position, furniture.transform.position)).First().transform;
            // Priority falls with distance but is capped at 70: 12 units gives 88, clamped to 70;
            // about 99 units gives 1.
            int distanceToPriorityConversion = Mathf.Clamp(100- (int)Vector3.Distance(transform.position, closestFurniture.position), 1, 70);

            taskEntry.SetData(distanceToPriorityConversion, closestFurniture.GetComponent<Furniture>().itemSpawnPosition);
        }

        /// <summary>
        /// A pending door always scores a fixed 75, and the first listed door is chosen.
        /// </summary>
        private void EvaluateOpenDoor(TaskEntry taskEntry)
        {          
            if(doorManager.doorsToOpenList.Count == 0)
            {
                taskEntry.SetData(0, null);
                return;
            }
            

            taskEntry.SetData(75, doorManager.doorsToOpenList[0].navigationTarget);
        }

        private void EvaluateGetItem(TaskEntry taskEntry)
        {
            // Holding an item rules out picking up another.
            if(itemHolding != null)
            {
                taskEntry.SetData(0, null);
                return;
            }

            // Only items without a parent transform are considered, which excludes items already
            // held or placed.
            var hitsColliders = Physics.OverlapSphere(transform.position, itemCheckRadius, itemLayerMask).ToList()
                .FindAll(hit => hit.gameObject.transform.parent == null);       
                
            if(hitsColliders.Count == 0)
            {
                taskEntry.SetData(0, null);
                return;
            }

            hitsColliders = hitsColliders.OrderBy(hit => Vector3.Distance(transform.position, hit.transform.position)).ToList();
            // Capped at 71, one above the repair cap, so a nearby loose item outranks a repair.
            int distanceToPriorityConversion = Mathf.Clamp(100 - (int)Vector3.Distance(transform.position, hitsColliders[0].gameObject.transform.position), 1, 71);
            taskEntry.SetData(distanceToPriorityConversion, hitsColliders[0].gameObject.transform);
        }

        private void EvaluateTransportItem(TaskEntry taskEntry)
        {
            if(itemHolding == null)
            {
                taskEntry.SetData(0, null);
                return;
            }

            // A fixed 72 ranks delivering a held item above fetching or repairing but below
            // opening doors.
            taskEntry.SetData(72, itemManager.GetFurnitureItemHolderPositionForItem(itemHolding.itemType));
        }

        private void EvaluateChasePlayer(TaskEntry taskEntry)
        {
            // Beyond playerChaseDistance the chase task scores nothing.
            if(Vector3.Distance(transform.position, playerController.transform.position) > playerChaseDistance)
            {
                taskEntry.SetData(0, null);
                return;
            }

            if(playerController.itemHolding != null)
            {
                // A player carrying an item scores 90, the highest priority used here.
                taskEntry.SetData(90, playerController.gameObject.transform);
                return;
            }

            if(playerController.interactable != null && playerController.interactable.isDestroying)
            {
                taskEntry.SetData(90, playerController.gameObject.transform);
                return;
            }

            // A nearby idle player is targeted with priority 0, which always loses to Idle's 1.
            taskEntry.SetData(0, playerController.gameObject.transform);
        }
    }
}
