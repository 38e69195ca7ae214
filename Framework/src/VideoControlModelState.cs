/*
 * Names the string states of a video control and offers predicates that group related states.
 */
namespace Framework
{
    public class VideoControlModelState
    {
        public const string Unknown = "unknown";
        public const string Available = "available";
        public const string AvailableOnhold = "onhold";
        public const string Active = "active";
        public const string LocalStop = "localStop";
        public const string LocalRestart = "localRestart";
        public const string RemoteStop = "remoteStop";
        public const string Ended = "ended";
        public const string Failed = "failed";

        /// <summary>
        /// Each check calls string.Equals on the argument, which is ordinal and case-sensitive, so
        /// a null state throws NullReferenceException.
        /// </summary>
        public static bool IsVideoAvailableStopped(string state)
        {
            return IsVideoStopped(state) || IsVideoAvailable(state);
        }

        public static bool IsVideoAvailable(string state)
        {
            // Active counts as available, so IsVideoAvailableStopped is true for available,
            // active, localStop and remoteStop.
            return state.Equals(VideoControlModelState.Available) || IsVideoActive(state);
        }

        public static bool IsVideoActive(string state)
        {
            return state.Equals(VideoControlModelState.Active);
        }

        public static bool IsVideoEnded(string state)
        {
            return state.Equals(VideoControlModelState.Ended);
        }

        public static bool IsVideoStopped(string state)
        {
            return state.Equals(VideoControlModelState.LocalStop) || state.Equals(VideoControlModelState.RemoteStop);
        }
    }
}
