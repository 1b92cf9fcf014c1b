/*
 * Stand-in for the native AVD SDK and its server: the room's whiteboards.
 * Boards are kept by the room; nothing is drawn.
 */
#include <stdio.h>
#include <unistd.h>
#include "avd_stub.h"

enum { B_CREATE, B_UPDATE, B_SHARE };

static room_t *board_room(int handle)
{
    module_t *m = module_get(handle, K_BOARD);
    room_t *r = m ? room_get(m->room) : NULL;
    return r && r->joined ? r : NULL;
}

static board_t *board_find(room_t *r, const char *id)
{
    srvroom_t *s = r ? srvroom_find(r->roomId) : NULL;
    for (int i = 0; s && id && *id && i < MAX_BOARDS; i++)
        if (s->boards[i].used && strcmp(s->boards[i].board.boardId, id) == 0)
            return &s->boards[i];
    return NULL;
}

/* every whiteboard joined to r's room, r's own too, hears of the board */
static void notify(room_t *r, int what, const TWhiteboard *board, const char *bid)
{
    module_t *m;
    FOR_ALL(m, K_BOARD, r)
    {
        MWhiteBoard_Callback *cb = &m->cb.board;
        if (board && what == B_CREATE && cb->onCreateBoardNotify)
            cb->onCreateBoardNotify(m->handle, *board);
        if (board && what == B_UPDATE && cb->onUpdateBoardNotify)
            cb->onUpdateBoardNotify(m->handle, *board);
        if (board && what == B_SHARE && cb->onShareBoardNotify)
            cb->onShareBoardNotify(m->handle, *board);
        if (!board && what == B_SHARE && cb->onCloseBoardNotify)
            cb->onCloseBoardNotify(m->handle, bid);
        if (!board && what == B_CREATE && cb->onRemoveBoardNotify)
            cb->onRemoveBoardNotify(m->handle, bid);
    }
}

API int avd_whitebord_init(int room, MWhiteBoard_Callback *cb, int *handle)
{
    return module_init(K_BOARD, room, cb, sizeof *cb, handle);
}

API int avd_whitebord_uninit(int handle)
{
    return module_free(handle, K_BOARD);
}

API int avd_createBoard(int handle, TWhiteboard *board)
{
    avd_lock();
    room_t *r = board_room(handle);
    srvroom_t *s = r ? srvroom_find(r->roomId) : NULL;
    if (!s)
        RET(Err_Wrong_Status);
    if (board_find(r, board->boardId))
        RET(Err_Invalid_Arg);
    board_t *b = NULL;
    for (int i = 0; !b && i < MAX_BOARDS; i++)
        if (!s->boards[i].used)
            b = &s->boards[i];
    if (!b)
        RET(Err_Failure);
    b->used = 1;
    b->shared = 0;
    b->board = *board;
    b->board.boardId[sizeof b->board.boardId - 1] = 0;
    if (!*b->board.boardId)
        snprintf(b->board.boardId, sizeof b->board.boardId, "board%u", ++s->boardSeq);
    cpy(b->board.ownId, r->user.userId, sizeof b->board.ownId);
    cpy(board->boardId, b->board.boardId, sizeof board->boardId);
    notify(r, B_CREATE, &b->board, NULL);
    RET(0);
}

static int share(int handle, const char *id, int shared)
{
    avd_lock();
    room_t *r = board_room(handle);
    board_t *b = board_find(r, id);
    if (!b)
        RET(r ? Err_Not_Found : Err_Wrong_Status);
    b->shared = shared;
    notify(r, B_SHARE, shared ? &b->board : NULL, id);
    RET(0);
}

API int avd_shareBoard(int handle, const char *id) { return share(handle, id, 1); }
API int avd_closeBoard(int handle, const char *id) { return share(handle, id, 0); }

API int avd_removeBoard(int handle, const char *id)
{
    avd_lock();
    room_t *r = board_room(handle);
    board_t *b = board_find(r, id);
    if (!b)
        RET(r ? Err_Not_Found : Err_Wrong_Status);
    char bid[128];
    cpy(bid, b->board.boardId, sizeof bid);
    b->used = 0;
    notify(r, B_CREATE, NULL, bid);
    RET(0);
}

/* the board to change, locked; updated() tells every whiteboard and unlocks */
static board_t *updating(int handle, const char *id, int *result)
{
    avd_lock();
    room_t *r = board_room(handle);
    board_t *b = board_find(r, id);
    *result = b ? 0 : r ? Err_Not_Found : Err_Wrong_Status;
    return b;
}

static int updated(int handle, board_t *b, int result)
{
    if (b)
        notify(board_room(handle), B_UPDATE, &b->board, NULL);
    RET(result);
}

API int avd_updateBoard(int handle, const char *id, TWhiteboard board)
{
    int result;
    board_t *b = updating(handle, id, &result);
    if (b)
    {
        memcpy(board.boardId, b->board.boardId, sizeof board.boardId);
        memcpy(board.ownId, b->board.ownId, sizeof board.ownId);
        b->board = board;
    }
    return updated(handle, b, result);
}

API int avd_setWidth(int handle, const char *id, int width)
{
    int result;
    board_t *b = updating(handle, id, &result);
    if (b)
        b->board.width = (uint32_t)width;
    return updated(handle, b, result);
}

API int avd_setHeight(int handle, const char *id, int height)
{
    int result;
    board_t *b = updating(handle, id, &result);
    if (b)
        b->board.height = (uint32_t)height;
    return updated(handle, b, result);
}

API int avd_setBackgroundColor(int handle, const char *id, char r, char g, char bl, char a)
{
    int result;
    board_t *b = updating(handle, id, &result);
    if (b)
        b->board.clr = (TColor){(uint8_t)r, (uint8_t)g, (uint8_t)bl, (uint8_t)a};
    return updated(handle, b, result);
}

API int avd_setBackground(int handle, const char *id, const char *file, int timeout)
{
    (void)timeout;
    avd_lock();
    module_t *m = module_get(handle, K_BOARD);
    board_t *b = board_find(board_room(handle), id);
    if (!m)
        RET(Err_Wrong_Status);
    int result = !b || !file || access(file, R_OK) != 0 ? Err_Not_Found : 0;
    if (!result)
        cpy(b->board.filenamebkg, file, sizeof b->board.filenamebkg);
    if (m->cb.board.onSetBackgroundResult)
        m->cb.board.onSetBackgroundResult(handle, id, result, result ? "no such board or file" : "ok", file);
    RET(result);
}

static int attach(int handle, const char *id, uint32_t winid)
{
    int result;
    board_t *b = updating(handle, id, &result);
    if (b)
        b->board.wndid = winid;
    return updated(handle, b, result);
}

API int avd_attachBoard(int handle, const char *id, uint32_t winid) { return attach(handle, id, winid); }
API int avd_detachBoard(int handle, const char *id) { return attach(handle, id, 0); }

/* the n-th board of the room, or of its shared ones */
static board_t *board_at(int handle, uint32_t n, int sharedOnly)
{
    room_t *r = board_room(handle);
    srvroom_t *s = r ? srvroom_find(r->roomId) : NULL;
    for (int i = 0; s && i < MAX_BOARDS; i++)
        if (s->boards[i].used && (!sharedOnly || s->boards[i].shared) && n-- == 0)
            return &s->boards[i];
    return NULL;
}

static uint32_t board_count(int handle, int sharedOnly)
{
    avd_lock();
    uint32_t n = 0;
    while (board_at(handle, n, sharedOnly))
        n++;
    RET(n);
}

static int board_get(int handle, uint32_t index, TWhiteboard *board, int sharedOnly)
{
    avd_lock();
    board_t *b = board_at(handle, index, sharedOnly);
    if (!b)
        RET(Err_Invalid_Arg);
    *board = b->board;
    RET(0);
}

API uint32_t avd_getWhiteBoardCount(int handle) { return board_count(handle, 0); }
API uint32_t avd_getSharedWhiteCount(int handle) { return board_count(handle, 1); }
API int avd_getWhiteBoard(int handle, uint32_t index, TWhiteboard *board) { return board_get(handle, index, board, 0); }
API int avd_getSharedWhiteBoard(int handle, uint32_t index, TWhiteboard *board) { return board_get(handle, index, board, 1); }

API int avd_redrawall(int handle)
{
    avd_lock();
    RET(module_get(handle, K_BOARD) ? 0 : Err_Wrong_Status);
}
