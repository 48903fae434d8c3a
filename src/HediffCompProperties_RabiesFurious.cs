/*
 * Tunable numbers for the rabies comp: mean days between each kind of mental break, the odds of
 * passing exposure to an attack victim, and the extra daily severity once furious.
 */
using Verse;

namespace Rabies
{
    public class HediffCompProperties_RabiesFurious : HediffCompProperties
    {
        public float berserkMtbDays = 1.5f;
        public float wanderMtbDays = 0.7f;
        public float panicMtbDays = 2.5f;
        public float catatonicMtbDays = 3.5f;

        public float transmissionChance = 0.3f;
        public float furiousSeverityBoost = 0.5f;

        public HediffCompProperties_RabiesFurious()
        {
            compClass = typeof(HediffComp_RabiesFurious);
        }
    }
}
