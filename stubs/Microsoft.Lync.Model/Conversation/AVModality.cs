// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Conversation.AudioVideo): the add-in
// imports this namespace and uses nothing from it; the audio/video modality is declared so that
// the namespace exists.
namespace Microsoft.Lync.Model.Conversation.AudioVideo
{
    public class AVModality : Modality
    {
        internal AVModality()
        {
        }
    }
}
