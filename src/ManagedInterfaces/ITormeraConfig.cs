namespace ManagedInterfaces
{
    /// <summary>
    /// Access to the program's setting groups as the kernel hands them to the components.
    /// ManagedConfig.RSConfigWrapper implements it.
    /// </summary>
    public interface ITormeraConfig
    {
        ICommonConfig getCommonConfig();

        IAutoRipConfig getAutoRipConfig();
    }
}
