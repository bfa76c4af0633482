/*
 * Contract for emailing whether an update version succeeded.
 */
namespace WeltaVan.Logic.Interfaces
{
    public interface IEmailNotifier
    {
        void Notify(int version, bool success);
    }
}
