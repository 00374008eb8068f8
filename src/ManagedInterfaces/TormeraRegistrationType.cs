namespace ManagedInterfaces
{
    /// <summary>
    /// Registration type of a licence. Demo and Platinum (a paid retail licence) are the names the
    /// feature matrices use; they are aliases of the TormeraRegistrationType* values.
    /// </summary>
    public enum TormeraRegistrationType
    {
        TormeraRegistrationTypeDemo = 0,
        Demo = TormeraRegistrationTypeDemo,

        TormeraRegistrationTypeRetail = 1,
        Platinum = TormeraRegistrationTypeRetail,

        TormeraRegistrationTypeRetailSubProduct = 2,
        TormeraRegistrationTypeRetailTormera = 3,
    }
}
