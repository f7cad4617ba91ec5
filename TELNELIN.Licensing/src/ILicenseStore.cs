/*
 * Persists one stored license; SubscriptionInfoService treats a null Load as having no activation.
 */
namespace TELNELIN.Licensing;

public interface ILicenseStore
{
    StoredLicense? Load();
    void Save(StoredLicense state);
    void Clear();
}
