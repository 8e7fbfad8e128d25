namespace Common.Interface
{
    /// <summary>
    /// The one entry point the UI calls (Businnes.Facade.Facade). No caller holds it by this type.
    /// </summary>
    public interface IFacade
    {
    }
}
