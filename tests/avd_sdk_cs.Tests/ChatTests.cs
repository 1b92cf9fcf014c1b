/*
 * Tests public and private chat between the joined local user and a CApi peer. Messages the peer
 * sends must arrive through MChat events with their UTF-8 text unchanged. History queries return
 * pages in the order chosen by their first argument.
 */
using System.Linq;
using System.Text;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

namespace avd_sdk_cs.Tests
{
    public class ChatTests : EngineTest
    {
        [Fact]
        public void PeerMessageArrivesAndHistoryPagesNewestFirst()
        {
            Room room = joined();
            MChat chat = MChat.getChat(room);
            var peer = new Peer(roomId, "peer");
            int peerChat = peer.chat();
            cMessage got = new cMessage();
            chat.onPublicMessage += m => got = m;

            // Non-ASCII text goes out as UTF-8 bytes with an explicit byte length, to check that
            // it is decoded back intact.
            byte[] text = Encoding.UTF8.GetBytes("你好");
            Assert.Equal(0, CApi.avd_chat_sendPublicMessage(peerChat, text, (uint)text.Length));
            Assert.Equal("你好", got.message);
            Assert.Equal("peer", got.fromId);
            Assert.Equal("peer", got.fromName);

            for (int i = 1; i <= 25; i++)
                Assert.Equal(0, chat.sendPublicMessage("m" + i));
            // With true the page starts from the newest message, so 25 sends give m25 first; the
            // peer's earlier greeting falls outside this page of 25.
            var page = chat.getPublicHistoryMessage(true, 0, 25);
            Assert.Equal(Enumerable.Range(1, 25).Reverse().Select(i => "m" + i), page.Select(m => m.message));
            Assert.Equal("me", page[0].fromId);
            Assert.Equal(page.Select(m => m.message), chat.getPublicHistoryMessageInner(true, 0, 25).Select(m => m.message));
            // With false the oldest message comes first, so the one-item page holds the peer's
            // greeting.
            Assert.Equal("你好", chat.getPublicHistoryMessage(false, 0, 1).Single().message);
        }

        [Fact]
        public void PrivateMessagesGoToOneUserAndStayInTheirHistory()
        {
            Room room = joined();
            MChat chat = MChat.getChat(room);
            var peer = new Peer(roomId, "peer");
            peer.chat();

            // The private message reaches the peer through the callback that Peer.chat()
            // installed. The public "all" that follows must stay out of the private history with
            // "peer".
            Assert.Equal(0, chat.sendPrivateMessage("psst", "peer"));
            Assert.Contains("private psst", peer.events);
            Assert.Equal(0, chat.sendPublicMessage("all"));
            Assert.Equal(new[] { "psst" }, chat.getPrivateHistoryMessage("peer", true, 0, 10).Select(m => m.message));
            // A recipient who is not in the room gives Err_Not_Found.
            Assert.Equal(ErrorCode.Err_Not_Found, chat.sendPrivateMessage("psst", "nobody"));
        }
    }
}
