/*
 * Lists time spans from a single day up to all time.
 */
namespace BribeRo.Models
{
    public enum Period
    {
        Daily,
        Weekly,
        Monthly,
        AllTime
    }
}
