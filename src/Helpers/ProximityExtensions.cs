/*
 * Reports whether every flag set in containsProximity is also set in proximity.
 */
namespace LansaLin.Helpers
{
    public static class ProximityExtensions
    {
        public static bool ContainsProximity(this Proximity proximity, Proximity containsProximity)
        {
            return (proximity & containsProximity) == containsProximity;
        }
    }
}
