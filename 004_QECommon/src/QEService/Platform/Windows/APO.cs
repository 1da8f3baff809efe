/*
 * Holds braced GUID strings for audio processing objects as constants. SPATIAL_APO and CAPTURE_APO
 * carry the same string, so a comparison against either one matches both.
 */
namespace QEService.Platform.Windows
{
    internal static class APO {

        // {D9CC7B25-DFB0-4945-8BB2-91C5F118157E}
        public const string BYPASS_APO = "{D9CC7B25-DFB0-4945-8BB2-91C5F118157E}";

        // {3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}
        public const string SPATIAL_APO = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}";

        // {A7E25642-2EB0-4BE1-BF38-FF1BCB03612C}
        public const string EQUALIZER_APO = "{A7E25642-2EB0-4BE1-BF38-FF1BCB03612C}";

        // {3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}
        public const string CAPTURE_APO = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}";

        public const string SPATIAL_BYPASS_APO = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}";
    }
}
