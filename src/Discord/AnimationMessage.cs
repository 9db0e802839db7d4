/*
 * Relays animation events as Unity messages, sent to this object, broadcast to its children or
 * sent up to its parents. Missing receivers raise no error.
 */
using UnityEngine;

namespace Discord
{
    public class AnimationMessage : MonoBehaviour
    {
        void AnimationBroadcastMessage(string messageName)
        {
            BroadcastMessage(messageName, SendMessageOptions.DontRequireReceiver);
        }

        void AnimationSendMessage(string messageName)
        {
            SendMessage(messageName, SendMessageOptions.DontRequireReceiver);
        }

        void AnimationSendMessageUpwards(string messageName)
        {
            SendMessageUpwards(messageName, SendMessageOptions.DontRequireReceiver);
        }
    }
}
