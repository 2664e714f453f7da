/*
 * The publishing state of a content entry.
 */
namespace Database.Enums
{
    public enum EnumContentState
    {
        Live
    }
}
