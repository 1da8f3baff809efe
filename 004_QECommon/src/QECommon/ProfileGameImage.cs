using System.Collections.Generic;

namespace QECommon
{
    /// <summary>
    /// The game image shown for a profile, by profile id; a profile without one shows the default profile icon.
    /// No profile has its own image yet.
    /// </summary>
    public static class ProfileGameImage
    {
        public static readonly IReadOnlyDictionary<string, string> PROFILE_ID_IMAGE_LIST = new Dictionary<string, string>();
    }
}
