/*
 * Base component that tags an object with an InteractableType for subclasses to branch on.
 */
using UnityEngine;

namespace Utils
{
    public class Interactable : MonoBehaviour
    {
        [Header("Interactable Settings")]
        public InteractableType interactableType;
    }
}
