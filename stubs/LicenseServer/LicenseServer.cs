// Stand-in for the licence server: this machine holds no licence, so no limitation is activated,
// every activation request is refused and the installed variant is the basic one (0).
namespace Ellemex.License
{
    public static class LicenseServer
    {
        public static bool IsActivated(LicenseLimitationId id)
        {
            return false;
        }

        public static bool RequestActivation(LicenseLimitationId id)
        {
            return false;
        }

        public static int GetVariant()
        {
            return 0;
        }
    }
}
