/*
 * Breakable scenery visual: a hit from its DamageReceiver runs per-target actions, life-threshold
 * reactions that launch single rigidbody pieces, and visual-effect events. Unless destruction must
 * wait for death, the hit then starts a destruction sequence. That sequence disables colliders and
 * renderers, throws the remaining pieces with an impulse based on the hitter's movement or
 * position, and fades sprites. It then either rebuilds the object or hides idleGo for good. Tuning
 * comes from allData.CurrentData. Awake records each piece's local pose for the rebuild, and
 * rigidDone marks thrown pieces so no path launches a piece twice.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;
namespace Magic.Visual
{
    public class DestroyableVisual : MagicBehavior, IDeepReferencer
    {
        /// <summary>
        /// A transform plus actions applied to it on each hit while Enabled. A life reaction can
        /// switch Enabled off by index, and SetComponent turns it back on.
        /// </summary>
        [System.Serializable]
        public class TargetAndActions
        {
            public Transform target;
            public GameAction[] toDoOnHit;
            public bool Enabled { get; set; }
        }

        /// <summary>
        /// Fires once when the life ratio drops below LifeRatio. It throws the listed bodies, which
        /// must also appear in rigidbody2Ds to be found, and optionally disables one
        /// SpecificTargets entry; -1 disables none.
        /// </summary>
        [System.Serializable]
        public class LifeChangeReaction
        {
            public float LifeRatio;
            public Rigidbody2D[] toDestroy;
            public bool Done { get; set; }
            public int specificTargetIndexToDisable =-1;
        }

        public TargetAndActions[] SpecificTargets;
        public LifeChangeReaction[] lifeChangeReaction;

        public DestroyableVisualFlagToData allData = new DestroyableVisualFlagToData();

        /// <summary>
        /// Renderers switched off as soon as destruction starts and back on when the object is
        /// rebuilt.
        /// </summary>
        public Renderer[] immediateDestroy = new Renderer[0];
        public Rigidbody2D[] rigidbody2Ds = new Rigidbody2D[0];
        /// <summary>
        /// Sprites faded toward endColor during the last fadeDuration seconds of destruction.
        /// </summary>
        public SpriteRenderer[] spriteRendererToFadeOuts = new SpriteRenderer[0];

        public Collider2D col;
        public GameObject globalCollider;
        public GameObject idleGo;
        public AnimateScale startingScaleAnimation;
        public VisualEffect[] visualEffects;
        public DamageReceiver damageReceiver;
        public SetTileOnEnable changeTiles;

        public Object Holder => this;

        public bool IsUnBreakable => false;
        readonly Color startColor = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// Fade target: half grey with zero alpha.
        /// </summary>
        readonly Color endColor = new Color(.5f, .5f, .5f, 0f);
        /// <summary>
        /// Indexed in parallel with rigidbody2Ds and sized in Awake; replacing rigidbody2Ds after
        /// Awake breaks that index match.
        /// </summary>
        private bool[] rigidDone;
        private Vector3[] rigidStartPositions;
        private Quaternion[] rigidStartRotations;

        public void Reset()
        {
            // Editor Reset: puts the object on the Receiver layer and picks up its own 2D
            // collider.
            gameObject.layer = LayerMask.NameToLayer("Receiver");
            col = GetComponent<Collider2D>();
        }

        public void Awake()
        {
            rigidDone = new bool[rigidbody2Ds.Length];
            rigidStartPositions = new Vector3[rigidbody2Ds.Length];
            rigidStartRotations = new Quaternion[rigidbody2Ds.Length];
            for (int i = 0; i < rigidbody2Ds.Length; i++)
            {
                rigidDone[i] = false;
                rigidStartPositions[i] = rigidbody2Ds[i].transform.localPosition;
                rigidStartRotations[i] = rigidbody2Ds[i].transform.localRotation;
            }
        }

        public void Start()
        {
            // The visual is put into its intact state before hits are subscribed.
            SetComponent();
            if (damageReceiver)
            {
                damageReceiver.OnReceiveHit += OnReceiveHit;
            }

        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }
        private void OnDestroy()
        {
            StopAllCoroutines();
        }
        /// <summary>
        /// Returns to the intact state: pieces unsimulated, life reactions re-armed, targets
        /// enabled, and colliders, idle object and tile setter on. Piece poses and rigidDone are
        /// not restored here; StartingAndIdleing does that.
        /// </summary>
        public void SetComponent()
        {
            for (int i = 0; i < rigidbody2Ds.Length; i++)
            {
                rigidbody2Ds[i].simulated = false;
            }
            if (lifeChangeReaction != null)
            {
                for (int i = 0; i < lifeChangeReaction.Length; i++)
                {
                    lifeChangeReaction[i].Done = false;
                }
            }

            for (int i = 0; i < SpecificTargets.Length; i++)
            {
                SpecificTargets[i].Enabled = true;
            }
            if (globalCollider)
            {
                globalCollider.SetActive(true);
            }
            if (col)
            {
                col.enabled = true;
            }
            if (idleGo)
            {
                idleGo.SetActive(true);
            }
            if (changeTiles)
            {
                changeTiles.enabled = true;
            }
        }
        public void SpawnUnbreakableFX(Vector2 fromDirection)
        {
            for (int i = 0; i < allData.CurrentData.toDoOnUnbreakable.Length; i++)
            {
                allData.CurrentData.toDoOnUnbreakable[i].Action(this);
            }
            // The null test is in the loop condition, so a missing array just skips the loop.
            for (int i = 0; visualEffects != null && i < visualEffects.Length; i++)
            {
                if (visualEffects[i])
                {
                    visualEffects[i].SendEvent(allData.CurrentData.onUnbreakableVisualEffectEvent);
                }
            }
        }

        /// <summary>
        /// Order per hit: target actions, then life reactions, then hit effects. Destruction starts
        /// only if destroyOnlyWhenDead is off or life has dropped to 0 or below.
        /// </summary>
        public void OnReceiveHit(FightCollider fightC)
        {
            if (IsUnBreakable)
            {
                SpawnUnbreakableFX(fightC.controller.transform.position - transform.position);
                return;
            }
            DoSpecificActions();

            DoAllLifeChangeReactions(fightC);
            for (int i = 0; visualEffects != null && i < visualEffects.Length; i++)
            {
                if (visualEffects[i])
                {
                    visualEffects[i].SendEvent(allData.CurrentData.onHitVisualEffectEvent);
                }
            }
            // With destroyOnlyWhenDead set, a hit that leaves CurrentLife at 5 returns here, while
            // one that leaves it at 0 goes on to destruction.
            if (allData.CurrentData.destroyOnlyWhenDead && damageReceiver.healthManager.CurrentLife > 0f)
            {
                return;
            }
            StartCoroutine(Destroying(fightC));

        }
        private void DoAllLifeChangeReactions(FightCollider fightCollider)
        {
            if (lifeChangeReaction != null)
            {
                for (int i = 0; i < lifeChangeReaction.Length; i++)
                {
                    // Strict less-than: with LifeRatio 0.5, a ratio of exactly 0.5 does not fire
                    // but 0.49 does. Done then blocks the reaction until SetComponent re-arms it.
                    if(!lifeChangeReaction[i].Done && damageReceiver.healthManager.LifeRatio < lifeChangeReaction[i].LifeRatio)
                    {
                        lifeChangeReaction[i].Done = true;
                        for (int j = 0; j < lifeChangeReaction[i].toDestroy.Length; j++)
                        {
                            // IndexOf maps each listed body to its slot in rigidbody2Ds; a body
                            // missing from that array yields -1, which DestroyOneRigid ignores.
                            StartCoroutine(DestroyOneRigid(fightCollider, System.Array.IndexOf(rigidbody2Ds, lifeChangeReaction[i].toDestroy[j])));
                        }
                  
                        // Out-of-range indices, including the default -1, disable nothing.
                        if(lifeChangeReaction[i].specificTargetIndexToDisable>=0 && lifeChangeReaction[i].specificTargetIndexToDisable<SpecificTargets.Length)
                        {
                            SpecificTargets[lifeChangeReaction[i].specificTargetIndexToDisable].Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws one piece, chosen by its rigidbody2Ds index; an invalid index or an already
        /// thrown piece is ignored.
        /// </summary>
        public void DestroySpecificPart(FightCollider fightCollider, int index)
        {
            StartCoroutine(DestroyOneRigid(fightCollider, index));
        }
        IEnumerator DestroyOneRigid(FightCollider fightCollider, int index)
        {
            // A null hitter, an out-of-range index, a missing body or an already thrown piece all
            // return without effect.
            if (fightCollider == null || index <= -1 || index >= rigidbody2Ds.Length || rigidbody2Ds[index] == null || rigidDone[index])
            {
                yield break;
            }

            rigidDone[index] = true;
            var dir = ComputeDir(fightCollider);
            rigidbody2Ds[index].simulated = true;
            // With no usable move direction, the push points straight away from the hitter.
            // Otherwise positionInfluenceOverVelocity blends from the move direction at 0 to the
            // away direction at 1. At 0.5 the result is the midpoint of two unit vectors, which is
            // shorter than 1 when they differ.
            if (dir == Vector2.zero)
            {
                rigidbody2Ds[index].AddForce((rigidbody2Ds[index].position - (Vector2)fightCollider.transform.position).normalized * allData.CurrentData.physicForce, ForceMode2D.Impulse);
            }
            else
            {
                rigidbody2Ds[index].AddForce(Vector2.Lerp(dir.normalized, (rigidbody2Ds[index].position - (Vector2)fightCollider.transform.position).normalized, allData.CurrentData.positionInfluenceOverVelocity) * allData.CurrentData.physicForce, ForceMode2D.Impulse);
            }
            // Random.value lies in [0,1], so the spin is a random fraction of torqueForce and
            // never changes sign.
            rigidbody2Ds[index].AddTorque(Random.value * allData.CurrentData.torqueForce, ForceMode2D.Impulse);

            yield return new WaitForSeconds(allData.CurrentData.destroyingDuration);
            // Once destroyingDuration has passed, the piece stops simulating wherever it landed.
            rigidbody2Ds[index].simulated = false;
        }

        private void TestHit()
        {
            for (int i = 0; visualEffects != null && i < visualEffects.Length; i++)
            {
                if (visualEffects[i])
                {
                    visualEffects[i].SendEvent(allData.CurrentData.onHitVisualEffectEvent);
                }
            }
        }

        /// <summary>
        /// Runs the destroy actions and effects, turns off hit detection and instant renderers,
        /// then either plays the physics-and-fade phase or hides idleGo. After destroyDuration it
        /// rebuilds or stays destroyed.
        /// </summary>
        IEnumerator Destroying(FightCollider fightCollider)
        {
            for (int i = 0; i < allData.CurrentData.toDoOnDestroy.Length; i++)
            {
                allData.CurrentData.toDoOnDestroy[i].Action(this);
            }
            for (int i = 0; visualEffects != null && i < visualEffects.Length; i++)
            {
                if (visualEffects[i])
                {
                    visualEffects[i].SendEvent(allData.CurrentData.onDestroyVisualEffectEvent);
                }
            }

            col.enabled = false;
            if (changeTiles)
            {
                changeTiles.enabled = false;
            }

            if (globalCollider)
            {
                globalCollider.SetActive(false);
            }

            Vector2 dir = ComputeDir(fightCollider);
            for (int i = 0; i < immediateDestroy.Length; i++)
            {
                immediateDestroy[i].enabled = false;
            }
            // A destroyingDuration of 0 or less skips the physics and fade and hides idleGo at
            // once.
            if (allData.CurrentData.destroyingDuration > 0)
            {
                for (int i = 0; i < rigidbody2Ds.Length; i++)
                {
                    // Pieces already thrown by life reactions or DestroySpecificPart are not
                    // pushed again.
                    if (!rigidDone[i])
                    {
                        rigidbody2Ds[i].simulated = true;
                        if (dir == Vector2.zero)
                        {
                            rigidbody2Ds[i].AddForce((rigidbody2Ds[i].position - (Vector2)fightCollider.transform.position).normalized * allData.CurrentData.physicForce, ForceMode2D.Impulse);
                        }
                        else
                        {
                            rigidbody2Ds[i].AddForce(Vector2.Lerp(dir.normalized, (rigidbody2Ds[i].position - (Vector2)fightCollider.transform.position).normalized, allData.CurrentData.positionInfluenceOverVelocity) * allData.CurrentData.physicForce, ForceMode2D.Impulse);
                        }
                        rigidbody2Ds[i].AddTorque(Random.value * allData.CurrentData.torqueForce, ForceMode2D.Impulse);
                        rigidDone[i] = true;
                    }
                }

                // Waits for the part of destroyingDuration before the fade: a 2 s duration with a
                // 0.5 s fade waits 1.5 s and then fades for 0.5 s.
                yield return new WaitForSeconds(allData.CurrentData.destroyingDuration - allData.CurrentData.fadeDuration);
                float fadeUntilTime = Time.time + allData.CurrentData.fadeDuration;
                // A fadeDuration of 0 makes this infinite, but the loop below then never runs
                // because fadeUntilTime equals the current time.
                float invFadeTime = 1.0f / allData.CurrentData.fadeDuration;
                while (Time.time < fadeUntilTime)
                {
                    for (int i = 0; i < spriteRendererToFadeOuts.Length; i++)
                    {
                        // The lerp factor falls from 1 at fade start to 0 at the end, moving
                        // colors from startColor to endColor; halfway, alpha is 0.5.
                        spriteRendererToFadeOuts[i].color = Color.Lerp(endColor, startColor, (fadeUntilTime - Time.time) * invFadeTime);
                    }
                    yield return new WaitForEndOfFrame();
                }
                for (int i = 0; i < rigidbody2Ds.Length; i++)
                {
                    rigidbody2Ds[i].simulated = false;
                }
            }
            else
            {
                idleGo.SetActive(false);
            }

            // The wait happens even when the object will not return. Rebuild happens only if
            // destroyDuration is positive and doNotReactivate is off.
            yield return new WaitForSeconds(allData.CurrentData.destroyDuration);
            if (allData.CurrentData.destroyDuration > 0 && !allData.CurrentData.doNotReactivate)
            {
                StartCoroutine(StartingAndIdleing());
            }
            else
            {
                Destroyed();
            }
        }

        /// <summary>
        /// Returns the hitter's average recent move when its squared length exceeds 0.25, meaning a
        /// length above 0.5; otherwise it returns zero. Callers treat zero as a push away from the
        /// hitter. A hitter without ControllerMovement also gives zero.
        /// </summary>
        private static Vector2 ComputeDir(FightCollider fightCollider)
        {
            Vector2 dir = Vector2.zero;
            if (fightCollider.controller.TryGetSpecificBehavior<ControllerMovement>(out var movement))
            {
                if (movement.GetAvrLastMove().sqrMagnitude > .25f)
                {
                    dir = movement.GetAvrLastMove();
                }
            }

            return dir;
        }

        /// <summary>
        /// Rebuild: re-arms everything through SetComponent, restores pieces, colors and renderers,
        /// shows idleGo, and replays the scale animation. It then keeps col off until startDuration
        /// has passed.
        /// </summary>
        IEnumerator StartingAndIdleing()
        {
            SetComponent();
            // SetComponent has just enabled col, so it is switched off again to keep the object
            // unhittable during start-up.
            col.enabled = false;
            for (int i = 0; i < rigidbody2Ds.Length; i++)
            {
                rigidDone[i] = false;
                rigidbody2Ds[i].velocity = Vector2.zero;
                rigidbody2Ds[i].angularVelocity = 0f;
                // Velocities are zeroed and the local poses captured in Awake are put back.
                rigidbody2Ds[i].transform.localPosition = rigidStartPositions[i];
                rigidbody2Ds[i].transform.localRotation = rigidStartRotations[i];
            }
            for (int i = 0; i < spriteRendererToFadeOuts.Length; i++)
            {
                spriteRendererToFadeOuts[i].color = startColor;
            }
            for (int i = 0; i < immediateDestroy.Length; i++)
            {
                immediateDestroy[i].enabled = true;
            }
            idleGo.SetActive(true);
            if (startingScaleAnimation)
            {
                startingScaleAnimation.enabled = true;
            }
            yield return new WaitForSeconds(allData.CurrentData.startDuration);
            col.enabled = true;
        }

        public void SetAsDestroyed()
        {
            Destroyed();
        }

        /// <summary>
        /// Only idleGo is hidden. When reached through SetAsDestroyed, colliders and other
        /// components are left as they are.
        /// </summary>
        void Destroyed()
        {
            idleGo.SetActive(false);
        }
        /// <summary>
        /// Each enabled target's actions receive that target's transform, whereas destroy and
        /// unbreakable actions receive this component.
        /// </summary>
        private void DoSpecificActions()
        {
            for (int i = 0; i < SpecificTargets.Length; i++)
            {
                if (SpecificTargets[i].Enabled)
                {
                    for (int j = 0; j < SpecificTargets[i].toDoOnHit.Length; j++)
                    {
                        SpecificTargets[i].toDoOnHit[j].Action(SpecificTargets[i].target);
                    }
                }
            }
        }

        /// <summary>
        /// Flag-keyed sets of DestroyableVisualData; allData.CurrentData supplies the tuning values
        /// read throughout this class.
        /// </summary>
        [System.Serializable]
        public class DestroyableVisualFlagToData : FlagToDataList<DestroyableVisualData, DestroyableVisualCouple> { }

        [System.Serializable]
        public class DestroyableVisualCouple : FlagDataCouple<DestroyableVisualData>
        {
        }
        /// <summary>
        /// damageReceiver and changeTiles are looked up under the controller only when they are not
        /// already assigned.
        /// </summary>
        protected override void LinkAllDependencies()
        {
            if (damageReceiver == null)
            {
                damageReceiver = controller.GetComponentInChildren<DamageReceiver>();
            }
            if (changeTiles == null)
            {
                changeTiles = controller.GetComponentInChildren<SetTileOnEnable>();
            }
        }

        /// <summary>
        /// Treats every Rigidbody2D under idleGo as a piece. Renderers found on piece objects are
        /// removed from the instant-disable list, and their sprite renderers become fade targets.
        /// As a result, pieces fade out while everything else vanishes at once.
        /// </summary>
        private void AutoRegisterDestructibleData()
        {
            rigidbody2Ds = idleGo.GetComponentsInChildren<Rigidbody2D>();
            List<Renderer> tempR = new List<Renderer>(idleGo.GetComponentsInChildren<Renderer>());
            List<SpriteRenderer> tempsr = new List<SpriteRenderer>();
            for (int i = 0; i < rigidbody2Ds.Length; i++)
            {
                Renderer r = rigidbody2Ds[i].gameObject.GetComponent<Renderer>();
                SpriteRenderer sr = rigidbody2Ds[i].GetComponent<SpriteRenderer>();
                if (r != null)
                {
                    tempR.Remove(r);
                }

                if (sr != null)
                {
                    tempsr.Add(sr);
                }
            }
            immediateDestroy = tempR.ToArray();
            spriteRendererToFadeOuts = tempsr.ToArray();

        }
    }
}
