/*
 * Launch source parsed from /RunningFrom; unrecognized values become Manual.
 */
namespace AllaRel
{
    public enum eRunningSource
    {
        Manual,
        Schedule
    }
}
