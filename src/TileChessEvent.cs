/*
 * Forwards a player's interaction with one board tile to the chess object, passing only this
 * tile's index.
 */
using GameNetcodeStuff;
using UnityEngine;

internal class TileChessEvent : MonoBehaviour
{
	public int tile;

	public ChessObject chessObject;

	private InteractTrigger interactTrigger;

	public void Awake()
	{
		Debug.Log("Awake tile:" + tile);
		interactTrigger = GetComponent<InteractTrigger>();
		interactTrigger.onInteract.AddListener(SelectTile);
	}

	public void OnDestroy()
	{
		// Unsubscribes the listener added in Awake, so a destroyed tile stops handling interact
		// events.
		interactTrigger.onInteract.RemoveListener(SelectTile);
	}

	public void SelectTile(PlayerControllerB player)
	{
		chessObject.SelectTile(tile);
	}
}
