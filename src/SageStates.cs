/*
 * Passes each of the character's fourteen entity state types to Content.AddEntityState, one call
 * per type, from a fixed list.
 */
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;

namespace NarutoSageMod.Survivors.NarutoSage
{
    public static class SageStates
    {
        /// <summary>
        /// Only types appear here, never instances. Each of the fourteen is listed once, starting
        /// with SageMain and SageIntro.
        /// </summary>
        public static void Init()
        {
            Content.AddEntityState(typeof(SageMain));
            Content.AddEntityState(typeof(SageIntro));
            Content.AddEntityState(typeof(SagePrimary));
            Content.AddEntityState(typeof(FrogKumite));
            Content.AddEntityState(typeof(AirKumite));
            Content.AddEntityState(typeof(DiveKick));
            Content.AddEntityState(typeof(BigBallRasenganCharge));
            Content.AddEntityState(typeof(BigBallRasengan));
            Content.AddEntityState(typeof(CloneCatapult));
            Content.AddEntityState(typeof(FrogCall));
            Content.AddEntityState(typeof(RasenShurikenCharge));
            Content.AddEntityState(typeof(RasenShurikenThrow));
            Content.AddEntityState(typeof(OdamaRasenganCharge));
            Content.AddEntityState(typeof(OdamaRasenganRelease));
        }
    }
}
