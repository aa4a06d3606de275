namespace GarmeTo
{
    /// <summary>
    /// This setting chooses the rule that decides whether an available version counts as a new
    /// major version. For the default value 0, the documented rule accepts only a major number that
    /// is exactly one higher.
    /// </summary>
    public enum NewMajorVersionDefinedBy
    {
        /// <summary>
        /// This is the standard case - we are checking the number, if it was increased by one.
        /// If it is higher than that, we will assume that the annotation has diverted and we will not show the appropriate message.
        /// </summary>
        HigherMajorVersionNumber = 0,
        /// <summary>
        /// In this case, we will not look at the major version number, but the year when the application was built.
        /// So if the major version number is simply increased for marketing reasons.
        /// </summary>
        HigherAppYear,
        /// <summary>
        /// In this case, we will make sure that the App Year and the Major Version Number have both been increased,
        /// Suppose you start with a number 1.0.x in 2014 and the year - next version is published in 2015.
        /// You take the number 2.0.x then, this is exactly what was annotated.
        /// But 3.0.x would already be a jump - this is exactly what you have documented 
        ///    with the exception of a mid-half jump (from 2014 to March 2015).
        /// </summary>
        HigherAppYearAndMajorVersionNumber,
    } ;
}
