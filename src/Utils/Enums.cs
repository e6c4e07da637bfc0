/*
 * Shared enumerations for item kinds, the enemy's task kinds, break sounds and interactable kinds.
 */
namespace Utils
{
    public enum ItemType
    {
        None,
        // Tools
        Screwdriver,
        Crowbar,
        Hammer,
        WoodSaw,

        // Keys
        KeyBundle,
        KeyCard,

        // Electronics & Tech
        NotebookOpen,
        VideoCamera,
        ChildrenGrabberToy,

        // Decorative & Quirky
        PictureFrame,

        // Toys
        Lightsaber,

        // Infrastructure & Utility
        FluorescentTube,
        CarBattery,
        GasCanister,
        Plunger,
        Broom,
        Mop,
        Bucket,
    }


    /// <summary>
    /// The enemy's task choice is made from TaskEntry priorities; these numeric values take no part
    /// in it.
    /// </summary>
    public enum EnemyAiTaskType
    {
        Idle,
        Repair,
        OpenDoor,
        GetItem,
        TransportItem,
        /// <summary>
        /// Set explicitly to 10, leaving a gap after TransportItem's implicit value of 4.
        /// </summary>
        ChasePlayer = 10,
    }

    public enum BreakSoundType
    {
        AlienBreakNoise,
        MetalGlass,
        WoodGlass,
        WoodBreak,
    }


    public enum InteractableType
    {
        None,
        Item,
        Furniture,
        Door,
        Goal,
        ItemHolder,
    }
}
