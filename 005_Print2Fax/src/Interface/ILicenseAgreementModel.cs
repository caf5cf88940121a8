namespace Print2Fax.Interface
{
    /// <summary>
    /// The licence agreement's text and where it came from (LicenseAgreementModel).
    /// </summary>
    public interface ILicenseAgreementModel
    {
    }
}
