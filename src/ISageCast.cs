namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>A state in which a Sage cast runs: its helpers and orb stay while it lasts, and a skill does not cancel it.</summary>
    public interface ISageCast { }
}
