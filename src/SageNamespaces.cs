// A namespace that files of the survivor import; it holds no types of its own.
namespace NarutoSageMod.Survivors.NarutoSage.Weapons { }
