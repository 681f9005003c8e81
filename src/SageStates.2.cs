using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Every skill state the character enters must be registered here, or the game cannot create it
    /// by type.
    /// </summary>
    public static class SageStates
    {
        /// <summary>
        /// Registers the character's skill states as entity states.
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
