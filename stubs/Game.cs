// Stand-in for the game's own classes that the plug-in uses, not the game: a player, a trigger that
// a player clicks, and an item of the store. Only the members that are called.
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Events;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
    }
}

public class InteractTrigger : MonoBehaviour
{
    public string hoverTip;
    public UnityEvent<PlayerControllerB> onInteract = new UnityEvent<PlayerControllerB>();
}

public class UnlockableItem
{
    public GameObject prefabObject;
}
