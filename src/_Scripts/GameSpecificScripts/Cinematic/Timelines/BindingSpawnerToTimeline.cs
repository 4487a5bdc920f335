/*
 * Binds a spawned object, or a component found on it, to named tracks of a PlayableDirector by
 * matching output stream names. Link is called by a spawner. With linkToPlayerSpawner set,
 * FixedUpdate also polls for the first player and links it once it exists, then stops polling.
 * OnDisable clears every listed track and resets isLinked, so enabling the component again links
 * again.
 */
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Link objects spawned by a spawner to a timeline via a direct component bind.
/// </summary>
public class BindingSpawnerToTimeline : MonoBehaviour, INeedLinkFromSpawner
{
    [System.Serializable]
    public class TrackInfo
    {
        public enum TrackTargetType
        {
            GameObject,
            Controller,
            Animator
        }
        
        public string trackName;
        public TrackTargetType trackTargetType;
    }

    public bool linkToPlayerSpawner;
    public PlayableDirector playableDirector;
    public TrackInfo[] toTrack;
    public bool disableLinkSpawnedObject;
    private bool isLinked = false;

    public void OnDisable()
    {
        for (int i = 0; i < toTrack.Length; i++)
        {
            LinkToSpecificTrack(toTrack[i].trackName, null);
        }

        isLinked = false;
    }

    public void FixedUpdate()
    {
        // isLinked keeps the binding from being redone on every physics step.
        if (!linkToPlayerSpawner || isLinked) return;

        UserControllableSimple playerSimple = PlayerSpawner.GetFirstPlayer();

        if (playerSimple)
        {
            Link(playerSimple.controller.gameObject);
            isLinked = true;
        }
    }

    public void Link(GameObject target)
    {
        if (target == null) return;

        for (int i = 0; i < toTrack.Length; i++)
        {
            Object toBind = null;

            switch (toTrack[i].trackTargetType)
            {
                case TrackInfo.TrackTargetType.GameObject:
                    toBind = target;
                    break;
                case TrackInfo.TrackTargetType.Controller:
                    toBind = target.GetComponent<MagicCustomController>();
                    break;
                case TrackInfo.TrackTargetType.Animator:
                    MagicCustomController ctrl = target.GetComponent<MagicCustomController>();
                    ControllerAnimation ctrlAnim = null;
                    // When no ControllerAnimation is found, toBind stays null and the track ends
                    // up unbound.
                    if (ctrl.TryGetSpecificBehavior<ControllerAnimation>(ref ctrlAnim))
                    {
                        toBind = ctrlAnim.Animator;
                    }
                    break;
            }

            // A null here clears the track's binding, the same as OnDisable does.
            LinkToSpecificTrack(toTrack[i].trackName, toBind);
        }

        if (disableLinkSpawnedObject)
        {
            // The spawned object is hidden only after all tracks are bound.
            target.SetActive(false);
        }
    }

    private void LinkToSpecificTrack(string trackName, Object toBind)
    {
        foreach (var output in playableDirector.playableAsset.outputs)
        {
            // Every output with the matching name gets bound, not only the first one.
            if (output.streamName == trackName)
            {
                playableDirector.SetGenericBinding(output.sourceObject, toBind);
            }
        }
    }
}
