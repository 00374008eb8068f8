namespace ManagedInterfaces
{
    /// <summary>
    /// The services the kernel hands to every component when its business logic is created.
    /// </summary>
    public interface ITormeraInterfaces
    {
        ITormeraConfig getTormeraConfig();
        ITormeraLogin getTormeraLogin();
        ILicenseManager getLicenseManager();
        IFeaturesValidator getFeaturesValidator();
        PostProcessing.IPostProcessing getPostProcessing();
    }
}
