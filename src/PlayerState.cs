/*
 * The player's animation states. PlayerAnimationController writes the value into the Animator's
 * "State" integer, so Fall, the first value, is also the Animator's default.
 */
public enum PlayerState
{
    Fall,
    Hook,
    HookStopped,
    HookFast,
    HookSlow,
    Roll,
    Finished
}
