/*
 * Points the exposure hediff's comp entry at HediffComp_RabiesExposure so the game creates that
 * comp.
 */
using Verse;

namespace Rabies
{
    public class HediffCompProperties_RabiesExposure : HediffCompProperties
    {
        public HediffCompProperties_RabiesExposure()
        {
            compClass = typeof(HediffComp_RabiesExposure);
        }
    }
}
