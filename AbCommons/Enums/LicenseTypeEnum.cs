namespace AbCommons.Enums
{
    /// <summary>
    /// The licence an application runs under.
    /// </summary>
    public enum LicenseTypeEnum
    {
        NotSet = 0,
        Free = 1,
        Lite = 2,
        /// <summary>
        /// The "ID200" version (see AppHost.Affiliate); DradeRia's default.
        /// </summary>
        ContactForm = 200
    }
}
