/*
 * Holds process-wide static values that any page can read or overwrite.
 */
namespace App6
{
    public static class GlobalneVarijable
    {
        public static int iWizardType;
        public static string sImgBase64;
        public static string sImgPath;
        public static string sBuildProjMsg;
    }
}
