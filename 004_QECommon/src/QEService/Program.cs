using System;

namespace QEService
{
    /// <summary>
    /// Profile switch operation input parameters
    /// </summary>
    public readonly struct PROFILE_SWITCH_INFO
    {
        public PROFILE_SWITCH_INFO(string profileId, ProfileSwitchCallbacks callbacks, object context = null)
        {
            ProfileId = profileId;
            Callbacks = callbacks;
            Context = context;
        }

        /// <summary>
        /// Profile name to switch
        /// </summary>
        public string ProfileId { get; }

        /// <summary>
        /// Callbacks to handle profile switch result
        /// </summary>
        public ProfileSwitchCallbacks Callbacks { get; }

        /// <summary>
        /// This context will be returned as is to the profile switch result callback
        /// Could be use to indentify profile switch operation for example
        /// </summary>
        public object Context { get; }
    }

    /// <summary>
    /// Profile switch status info
    /// </summary>
    public readonly struct PROFILE_SWITCH_STATUS
    {
        public PROFILE_SWITCH_STATUS(string profileId, string profileName, uint color, object context = null)
        {
            ProfileId = profileId;
            ProfileName = profileName;
            ProfileColor = color;
            Context = context;
        }

        /// <summary>
        /// Switched to profile ID
        /// </summary>
        public string ProfileId { get; }

        /// <summary>
        /// Switched to profile name
        /// </summary>
        public string ProfileName { get; }

        /// <summary>
        /// Switched to profile color
        /// </summary>
        public uint ProfileColor { get; }

        /// <summary>
        /// User context
        /// Will be set from profile switch operation input parameters
        /// </summary>
        public object Context { get; }
    }

    /// <summary>
    /// Profile switch error info
    /// </summary>
    public readonly struct PROFILE_SWITCH_FAIL
    {
        public PROFILE_SWITCH_FAIL(string profileName, ProfileSwitchError error, object context = null)
        {
            ProfileName = profileName;
            Error = error;
            Context = context;
        }

        /// <summary>
        /// Profile name switch attempted to
        /// </summary>
        public string ProfileName { get; }

        /// <summary>
        /// Profile switch error type
        /// </summary>
        public ProfileSwitchError Error { get; }

        /// <summary>
        /// User context
        /// Will be set from profile switch operation input parameters
        /// </summary>
        public object Context { get; }
    }

    public class Program
    {
        public static void Run(string[] args)
        {
            System.Diagnostics.Trace.WriteLine("Type \"exit\" to exit the program.");

            string text;
            while ((text = System.Console.ReadLine()) != null)
            {
                if (text.ToUpper().Equals("EXIT"))
                {
                    QEDebug.Log.Info("QuantumService exit the console!");
                    break;
                }
            }
        }
    }
}
