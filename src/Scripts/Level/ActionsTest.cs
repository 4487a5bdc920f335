/*
 * Runs a configured list of GameActions, both on demand and whenever the behavior is enabled.
 * OnHitAction entries receive hitDirection, while every other action receives this component as
 * its caller.
 */
using Magic;
using UnityEngine;

public class ActionsTest : MagicBehavior, IOnEnable {
    
    public GameAction[] actions;
    public Vector2 hitDirection;
    
    protected override void LinkAllDependencies() {
    }
    
    public void PlayActions() {
        for (int i = 0; i < this.actions.Length; i++) {
            // Empty or destroyed slots fail the implicit bool check and are skipped.
            if (this.actions[i]) {
                if (this.actions[i] is OnHitAction) {
                    (this.actions[i] as OnHitAction)?.Action(this.hitDirection);
                }
                else {
                    this.actions[i].Action(this);
                }
            }
        }
    }
    
    public void OnEnableBehavior() {
        for (int i = 0; i < this.actions.Length; i++) {
            if (this.actions[i]) {
                if (this.actions[i] is OnHitAction) {
                    (this.actions[i] as OnHitAction)?.Action(this.hitDirection);
                }
                else {
                    this.actions[i].Action(this);
                }
            }
        }
    }
}
