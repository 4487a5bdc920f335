/*
 * Keeps a static list of hook targets that any camera can currently see. Targets are added when
 * they become visible and removed when they become invisible or disabled. Each target tints its
 * sprite red when the player is far and green when the player is near.
 */
using System.Collections.Generic;
using UnityEngine;

public class HookTarget : MonoBehaviour
{
    /// <summary>
    /// The list is shared by every instance; removing the target in OnDisable keeps disabled
    /// targets out of it.
    /// </summary>
    public static List<HookTarget> targets = new List<HookTarget>();
    public SpriteRenderer rend;

    private void OnBecameVisible() {
        targets.Add(this);
        ReactToFarPlayer();
    }

    private void OnBecameInvisible() {
        targets.Remove(this);
        ReactToFarPlayer();
    }

    private void OnDisable() {
        targets.Remove(this);
    }

    public void ReactToNearPlayer() {
        rend.color = Color.green;
    }

    public void ReactToFarPlayer() {
        rend.color = Color.red;
    }

    public void Start() {
        if (rend == null) {
            rend = GetComponent<SpriteRenderer>();
        }
    }
}
