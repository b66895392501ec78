namespace time.track.logic
{
    /// <summary>
    /// Licence information returned by Licence.GetLicenceInfo / GetLicenceInfoCloud. The service
    /// stores it but reads none of its members.
    /// </summary>
    public class Version
    {
    }
}
