/*
 * Seven internal license states, using the default numbering 0 to 6.
 */
namespace MelriLia.GTP
{
    internal enum LicenseState
    {
        evaluation,
        licensed,
        notyetdetermined,
        expired,
        error,
        designtime,
        requestRTKey
    }
}
