/*
 * Whether the device supports home-screen quick actions; this build reports no support.
 */
public enum QuickActionSupportState
{
    NoSupport
}
