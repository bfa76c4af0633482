/*
 * Contract for a validation check tied to an available-terminals URL.
 */
namespace WeltaVan.Logic.Interfaces
{
    public interface IValidator
    {
        string AvailableTerminalsUrl { get; }
        bool Validate();
    }
}
