/*
 * How a localized text is cased: as written, all lower case or all upper case.
 */
namespace AlreNor.Services.DevTools.Language
{
    public enum TEXTCASE_TYPE
    {
        DEFAULT, LOWER_CASE, UPPER_CASE
    }
}
