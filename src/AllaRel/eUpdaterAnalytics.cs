/*
 * Counter names; SendAnalytics sends the member's name as Name.
 */
namespace AllaRel
{
    public enum eUpdaterAnalytics
    {
        FailedRegisteringSchedualTask
    }
}
