/*
 * Base of a version holder: a subclass reports a fixed version string through Number.
 */
public abstract class Version
{
    /// <summary>
    /// The version string, for example "5.4.0".
    /// </summary>
    public abstract string Number { get; }
}
