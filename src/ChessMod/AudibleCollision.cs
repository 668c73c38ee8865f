/*
 * Plays the assigned clip once each time this object starts a collision.
 */
using UnityEngine;

namespace ChessMod;

public class AudibleCollision : MonoBehaviour
{
	public AudioClip soundOnCollision;

	private AudioSource audioSource;

	private void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		// Reuses an AudioSource already on the object and adds one only when none exists.
		if (audioSource == null)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		audioSource.PlayOneShot(soundOnCollision);
	}
}
