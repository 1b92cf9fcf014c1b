/*
 * Tests the whiteboard module of a joined room: a board created by a peer through CApi arrives as
 * a create notification with its fields decoded, and the local user's board goes through create,
 * share, update, width, background colour, close and remove, with each step raising its event in
 * order. Board ids are assigned by the module and learned only from onCreateBoardNotify, so tests
 * capture the id there before using it. Background files are checked for existence before being
 * stored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

namespace avd_sdk_cs.Tests
{
    public class WhiteboardTests : EngineTest
    {
        [Fact]
        public void PeerBoardReachesEveryWhiteboard()
        {
            Room room = joined();
            MWhiteBoard boards = MWhiteBoard.getWhiteboard(room);
            var peer = new Peer(roomId, "peer");
            Whiteboard got = new Whiteboard();
            boards.onCreateBoardNotify += (h, wb) => got = wb;

            // The native board struct carries strings as fixed-size byte arrays; only the title is
            // filled, UTF-8 encoded into 128 bytes.
            TWhiteboard board = new TWhiteboard
            {
                boardId = new byte[128], ownId = new byte[40], title = Utils.StrToUtf8ByteArray("Plan", 128, true),
                description = new byte[128], filenamebkg = new byte[128], width = 800,
            };
            Assert.Equal(0, CApi.avd_createBoard(peer.board(), ref board));
            Assert.Equal("Plan", got.title);
            // The owner reported is the peer that created the board.
            Assert.Equal("peer", got.ownId);
            Assert.Equal(800u, got.width);
            Assert.Equal(got.boardId, boards.getWhiteBoards().Single().boardId);
        }

        [Fact]
        public void OwnBoardIsSharedUpdatedAndRemoved()
        {
            Room room = joined();
            MWhiteBoard boards = MWhiteBoard.getWhiteboard(room);
            var events = new List<string>();
            string id = null;
            // The board id is known only once the create event delivers it.
            boards.onCreateBoardNotify += (h, wb) => { id = wb.boardId; events.Add("create " + wb.ownId); };
            boards.onShareBoardNotify += (h, wb) => events.Add("share " + wb.title);
            boards.onUpdateBoardNotify += (h, wb) => events.Add("update " + wb.title + " " + wb.width + " " + wb.clr.r);
            boards.onCloseBoardNotify += (h, bid) => events.Add("close");
            boards.onRemoveBoardNotify += (h, bid) => events.Add("remove " + (bid == id));

            Whiteboard wb = new Whiteboard();
            wb.Init();
            wb.title = "Draft";
            Assert.Equal(0, boards.createBoard(wb));
            Assert.Equal(0, boards.shareBoard(id));
            Assert.Equal(id, boards.getSharedWhiteBoards().Single().boardId);
            wb.title = "Final";
            Assert.Equal(0, boards.updateBoard(id, wb));
            Assert.Equal(0, boards.setWidth(id, 640));
            // The first colour argument lands in clr.r: the expected list shows 254 after Init,
            // then 200 here.
            Assert.Equal(0, boards.setBackground(id, (char)200, (char)20, (char)30, (char)40));
            Assert.Equal(0, boards.closeBoard(id));
            // Closing drops the board from the shared list but keeps it, since removeBoard still
            // succeeds next.
            Assert.Empty(boards.getSharedWhiteBoards());
            Assert.Equal(0, boards.removeBoard(id));
            Assert.Equal(new[] { "create me", "share Draft", "update Final 0 254", "update Final 640 254", "update Final 640 200", "close", "remove True" }, events);
            // Once removed, the id is unknown and sharing it returns Err_Not_Found.
            Assert.Equal(ErrorCode.Err_Not_Found, boards.shareBoard(id));
        }

        [Fact]
        public void BackgroundFileMustExist()
        {
            Room room = joined();
            MWhiteBoard boards = MWhiteBoard.getWhiteboard(room);
            string id = null;
            int result = 0;
            boards.onCreateBoardNotify += (h, wb) => id = wb.boardId;
            boards.onSetBackgroundResult += (h, bid, ret, file) => result = ret;
            Whiteboard wb = new Whiteboard();
            wb.Init();
            boards.createBoard(wb);

            // An empty board id returns -1 rather than a named error code.
            Assert.Equal(-1, boards.setBackground("", "bg.png"));
            // A missing file is refused with Err_Not_Found, and the same code arrives through
            // onSetBackgroundResult.
            Assert.Equal(ErrorCode.Err_Not_Found, boards.setBackground(id, Path.Combine(Path.GetTempPath(), "no-such-bg.png")));
            Assert.Equal(ErrorCode.Err_Not_Found, result);
            string file = Path.GetTempFileName();
            // An existing file is accepted and stored as the board's filenamebkg.
            Assert.Equal(0, boards.setBackground(id, file));
            Assert.Equal(file, boards.getWhiteBoards().Single().filenamebkg);
            File.Delete(file);
        }
    }
}
