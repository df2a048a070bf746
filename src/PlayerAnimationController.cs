/*
 * Picks the player's animator state each frame from its velocity and position relative to the hook
 * it hangs from, and flips the sprite to face the motion. Update computes a candidate state and
 * SetState decides whether to apply it, enforcing a minimum time between switches, a delay before
 * leaving Hook for a swing state, and refusing Fall straight after Hook unless forced.
 */
using AlreNor.Services.DevTools;
using UnityEngine;

public class PlayerAnimationController : MonoBehaviour
{
     public Animator     animator;
     public SpriteRenderer renderer;
     public PlayerState  currentState { get; private set; }
     private PlayerController    controller;
    
     [Header("Hooked vars")]
     public float    hookedStoppedSpeedThreshold = .1f;
     public float    hookAnimationDuration = 0.5f;
     private float    hookTime;

     [Header("Misc")]
     public float    minCooldownBetweenAnimations = 0.2f;
     public float    rollDuration = 0.2f;
     private float        switchTime;

     void    Awake()
     {
          controller = GetComponent<PlayerController>();
          SetState(PlayerState.Fall);
     }
    
     void    Update()
     {
          PlayerState newState = currentState;
          Vector2     velocity = controller._rb.velocity;

          // A real player with no hook only updates facing; the state stays as it is.
          if (controller.isReal && controller.hookedTarget == null)
          {
               renderer.flipX = velocity.x < 0;
               return;
          }
        
          // Non-real controllers swing around balancingHook instead of a hooked target.
          var     hookPos = controller.isReal ? controller.hookedTarget.transform.position : controller.balancingHook.transform.position;
          var     playerPos = controller._t.position;

          // if under the target
          if (playerPos.y <= hookPos.y)
          {
               renderer.flipX = velocity.x < 0;

               // if stopped
               if (velocity.magnitude <= hookedStoppedSpeedThreshold)
               {
                   newState = PlayerState.HookStopped;
               }
               else
               {
                    var pos = controller._t.position;
                    // Fast or Slow depends on whether the sprite faces toward the hook's side:
                    // left of the hook and moving left (flipX true) gives HookFast.
                    if (pos.x <= hookPos.x)
                         newState = renderer.flipX ? PlayerState.HookFast : PlayerState.HookSlow;
                   else
                       newState = renderer.flipX ? PlayerState.HookSlow : PlayerState.HookFast;
               }
          }
          else
          {
               // Above the hook the flip test is reversed, so flipX is true when moving right.
               renderer.flipX = velocity.x > 0;
               var pos = controller._t.position;
               if (pos.x > hookPos.x)
                    newState = renderer.flipX ? PlayerState.HookSlow : PlayerState.HookFast;
               else
                   newState = renderer.flipX ? PlayerState.HookFast : PlayerState.HookSlow;
          }
          SetState(newState);
     }

     public void SetState(PlayerState state, bool force = false)
     {
         // && binds tighter than ||: a repeated state is always ignored, and the cooldown applies
         // only when not forced.
         if (currentState == state || !force && Time.time - switchTime < minCooldownBetweenAnimations)
               return ;

          if (currentState == PlayerState.Hook && (state == PlayerState.HookFast || state == PlayerState.HookSlow))
          {
               // This check ignores force; hookTime is updated only when such a transition is
               // accepted.
               if (Time.time - hookTime < hookAnimationDuration)
                    return ;
               hookTime = Time.time;
          }

          if (!force && state == PlayerState.Fall && currentState == PlayerState.Hook)
               return;
        
          switchTime = Time.time;
          currentState = state;
          animator.SetInteger("State", (int)state);

          if (state == PlayerState.Finished)
          {
               // One frame after entering Finished, the State parameter is overwritten with 9999.
               Sequence.Create()
                    .AddFrameDelay(1)
                    .AddAction(() => animator.SetInteger("State", 9999))
                    .Run(0f);
          }
     }
}
