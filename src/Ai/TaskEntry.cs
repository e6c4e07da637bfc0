/*
 * Holds one AI task's priority and target Transform; SetData overwrites both, and the constructor
 * leaves target null.
 */
using UnityEngine;

namespace Ai
{
    public class TaskEntry
    {
        public int priority;
        public Transform target;

        public TaskEntry(int priority)
        {
            this.priority = priority;
        }

        public void SetData(int priority, Transform target)
        {
            this.priority = priority;
            this.target = target;
        }
    }
}
