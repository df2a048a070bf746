/// <summary>
/// Reports a fixed ad SDK version string through the Number property.
/// </summary>
public class MoPubSDKVersion : Version
{
    private const string _number = "5.4.0";

    public override string Number
    {
        get => _number;
    }
}
