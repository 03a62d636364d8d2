/*
 * Contract for fetching messages, described by a source-specific search type T.
 */
using System.Collections.Generic;

namespace MessageGrabber
{
    public interface IMessageGrabber<in T>
    {
        List<Message> GetMessages(T searchInfo);
    }
}
