/*
 * Carries the engine's answer to moving a call into a conference, echoing both ids.
 */
namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers MoveSessionToConferenceRequest.
    /// </summary>
    public class MoveSessionToConferenceResponse : BaseResponse
    {
        public int connectionId;
        public int conferenceId;
    }
}
