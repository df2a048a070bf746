/*
 * Strategy an autocomplete uses when searching its options, with ArraySort as the default.
 */
namespace UnityEngine.UI.Extensions
{
    public enum AutoCompleteSearchType
    {
        // Sort then search using array
        ArraySort,
        // search using linq
        Linq
    }
}
