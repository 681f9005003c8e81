namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    /// <summary>A state during which the Tailed Beast Ball's orb stays.</summary>
    public interface ISixBijuudamaCast { }
}
