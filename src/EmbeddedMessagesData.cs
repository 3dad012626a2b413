/*
 * Page holding a list of embedded messages, each with Id, Title and Message text.
 */
using System.Collections.Generic;

public class EmbeddedMessagesData : DataPage
{
    public List<EmbeddedMessage> EmbeddedMessages = new List<EmbeddedMessage>();

    [System.Serializable]
    public class EmbeddedMessage
    {
        public string Id;
        public string Title;
        public string Message;
    }
}
