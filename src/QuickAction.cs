/// <summary>
/// Holds a received quick action's type and whether it woke the app from background, with a
/// readable dump.
/// </summary>
public class QuickAction
{
	public string type;
	public bool isAwakeFromBackground;

	public override string ToString ()
	{
		return string.Format("  Type: {0} (length: {1})\n  isAwakeFromBackground: {2}", type, type.Length, isAwakeFromBackground);
	}
}
