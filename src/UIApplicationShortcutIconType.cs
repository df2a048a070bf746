/*
 * The system icon of a home-screen shortcut. DynamicShortcut writes it to JSON as its number and
 * reads it back from that number.
 */
public enum UIApplicationShortcutIconType
{
    None
}
