namespace NarutoSageMod.Forms
{
    /// <summary>A state that belongs to a form: it ends when the form is hidden.</summary>
    public interface IFormState { }
}
