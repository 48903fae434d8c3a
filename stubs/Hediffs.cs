/*
 * Stand-in for the host game, not the game itself: hediffs with severity and stages, their comps
 * made from each comp entry's compClass, the host's severity-per-day comp, and a pawn's health
 * tracker that adds, removes and ticks hediffs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class HediffCompProperties
    {
        public Type compClass;
    }

    public class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;

        public virtual void CompPostMake()
        {
        }

        public virtual void CompPostTick(ref float severityAdjustment)
        {
        }

        public virtual void CompExposeData()
        {
        }
    }

    /// <summary>The host's base rate: severity per day, added a sixty-thousandth each tick.</summary>
    public class HediffCompProperties_SeverityPerDay : HediffCompProperties
    {
        public float severityPerDay;

        public HediffCompProperties_SeverityPerDay()
        {
            compClass = typeof(HediffComp_SeverityPerDay);
        }
    }

    public class HediffComp_SeverityPerDay : HediffComp
    {
        public override void CompPostTick(ref float severityAdjustment)
        {
            severityAdjustment += ((HediffCompProperties_SeverityPerDay)props).severityPerDay / RimWorld.GenDate.TicksPerDay;
        }
    }

    public class Hediff : IExposable
    {
        public HediffDef def;
        public Pawn pawn;

        private float severity;

        /// <summary>Kept at or below the def's maxSeverity.</summary>
        public float Severity
        {
            get => severity;
            set => severity = Math.Min(value, def.maxSeverity);
        }

        /// <summary>The last of the def's stages whose minSeverity the severity has reached.</summary>
        public int CurStageIndex
        {
            get
            {
                int index = 0;
                for (int i = 0; i < def.stages.Count; i++)
                {
                    if (Severity >= def.stages[i].minSeverity) index = i;
                }
                return index;
            }
        }

        public HediffStage CurStage => def.stages.Count > 0 ? def.stages[CurStageIndex] : null;

        public virtual void Tick()
        {
        }

        public virtual void ExposeData()
        {
            string defName = def.defName;
            Scribe_Values.Look(ref defName, "def");
            Scribe_Values.Look(ref severity, "severity");
        }
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();

        /// <summary>Each comp adds to one adjustment, which is then added to the severity.</summary>
        public override void Tick()
        {
            float severityAdjustment = 0f;
            foreach (HediffComp comp in comps)
            {
                comp.CompPostTick(ref severityAdjustment);
            }
            Severity += severityAdjustment;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            foreach (HediffComp comp in comps)
            {
                comp.CompExposeData();
            }
        }
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn)
        {
            Hediff hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            if (hediff is HediffWithComps withComps)
            {
                foreach (HediffCompProperties props in def.comps)
                {
                    HediffComp comp = (HediffComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.comps.Add(comp);
                }
                foreach (HediffComp comp in withComps.comps)
                {
                    comp.CompPostMake();
                }
            }
            return hediff;
        }
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);

        public bool HasHediff(HediffDef def) => GetFirstHediffOfDef(def) != null;
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();

        public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);

        /// <summary>Ticks a copy of the list, so hediffs added or removed meanwhile do not break
        /// the loop; one removed earlier in this tick is skipped.</summary>
        public void HealthTick()
        {
            foreach (Hediff hediff in hediffSet.hediffs.ToList())
            {
                if (hediffSet.hediffs.Contains(hediff)) hediff.Tick();
            }
        }
    }
}
