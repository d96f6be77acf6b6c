/*
 * Round-trips a feedback Message through BuildHTTPBody and LoadFromHTTPBody, whose body carries
 * key=value fields separated by %0A.
 */
using EFModelCommon;
using Xunit;

namespace ZipIt.Tests
{
    public class MessageTests
    {
        [Fact]
        public void HttpBodyRoundTrip()
        {
            Message sent = new Message
            {
                Product = "ZipIt",
                Release = "1.2",
                Type = Message.MessageType.BugReport,
                Email = "a@b.example",
                Msg = "It broke.\nTwice."
            };
            string body = sent.BuildHTTPBody();

            // A fresh Message is filled only from the body text, so each field here comes from
            // parsing.
            Message got = new Message();
            got.LoadFromHTTPBody(body);

            Assert.Equal("ZipIt", got.Product);
            Assert.Equal("1.2", got.Release);
            Assert.Equal(Message.MessageType.BugReport, got.Type);
            Assert.Equal("a@b.example", got.Email);
            // the message runs to the end of the body, its closing separator included
            Assert.Equal("It broke.\nTwice.%0A", got.Msg);
        }

        [Fact]
        public void UnknownTypeIsSentAsSuggestionAndMissingFieldsStayEmpty()
        {
            // Unknown is sent as Suggestion.
            Message sent = new Message { Type = Message.MessageType.Unknown };
            Assert.Contains("type=Suggestion%0A", sent.BuildHTTPBody());

            Message got = new Message { Msg = "old" };
            // A body without release or message clears those fields, even the preset "old", and an
            // unrecognized type name reads back as Unknown.
            got.LoadFromHTTPBody("product=P%0Atype=Other%0A");

            Assert.Equal("P", got.Product);
            Assert.Equal(string.Empty, got.Release);
            Assert.Equal(Message.MessageType.Unknown, got.Type);
            Assert.Equal(string.Empty, got.Msg);
        }
    }
}
