/*
 * DActionPlayer.c - stands in for the vendor's native player library (DActionPlayer.dll).
 *
 * It does no decoding or drawing. It shows a plain child window, keeps the player state the
 * program sets (playlist, position, rate, zoom, mapping, rotation, gamma, labels), runs a clock
 * over a fixed length per file and reports through the callbacks the program registers.
 * Screenshots and screen recordings write a small placeholder file to the temp folder; the
 * equirectangular encoder copies its first input file to the output.
 *
 * Conventions, matching QuaroTia.Player.PlayerNative: cdecl, bool is a 1-byte C bool, strings
 * are const wchar_t*, times are 100-nanosecond units.
 */
#include <windows.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <wchar.h>

#define EXPORT __declspec(dllexport)

#define FILE_LENGTH 600000000LL /* 60 s per file */
#define TICK_MS 100
#define ZOOM_MAX 4
#define STEPS 10

/* QuaroTia.Player.PlayerStatus */
enum { ST_CLOSED, ST_READY, ST_OPEN_PENDING, ST_OPENED, ST_STARTED, ST_PAUSED, ST_STOPPED, ST_CLOSING };
/* PlayerNative.RecordingStatus */
enum { REC_ENCODING = 0, REC_RECORDED = 1, REC_FAILED = 2, REC_CANCELED = 3 };
/* recording state kept here */
enum { RS_IDLE, RS_CAPTURING, RS_ENCODING, RS_FINISHED };
/* QuaroTia.Player.ResumeCode */
#define RESUME_END_OF_PLAYLIST 1

typedef void (__cdecl *CbStatus)(int32_t status, void *user);
typedef void (__cdecl *CbTime)(int64_t hnsTime, void *user);
typedef void (__cdecl *CbFloat)(float value, void *user);
typedef void (__cdecl *CbContinue)(uint64_t param, void *user);
typedef void (__cdecl *CbFileChange)(const wchar_t *path, int64_t hnsSegmentOffset, void *user);
typedef void (__cdecl *CbError)(uint32_t errorCode, void *user);
typedef void (__cdecl *CbFileInfo)(const wchar_t *path, uint32_t index, void *user);
typedef void (__cdecl *CbRecStatus)(uint32_t status, const wchar_t *path, void *user);
typedef void (__cdecl *CbShot)(bool success, const wchar_t *path, void *user);
typedef void (__cdecl *CbResult)(bool success, void *user);

typedef struct {
    CRITICAL_SECTION lock;
    HWND hwnd;
    HANDLE thread;
    volatile LONG quit;

    CbStatus onStatus; CbTime onProgress; CbFloat onRate; CbContinue onContinue;
    CbFileChange onFileChange; CbError onError; CbFileInfo onFileInfo;
    CbRecStatus onRecStatus; CbFloat onRecProgress; CbShot onShot;
    void *user;

    wchar_t **paths; int count; int index;
    int status; int64_t pos; float rate; bool waiting; bool scrubbing;
    int zoom; int tableMode; float rotate; int gamma; bool visible;
    bool drawTitle, drawSpeed, drawTime; int dateFormat, speedFormat;
    bool shotBusy;
    int recState; int recStep; wchar_t recPath[MAX_PATH];
} Player;

typedef struct {
    HANDLE thread;
    volatile LONG busy, cancel;
    wchar_t *input, *output;
    CbFloat onProgress; CbResult onResult; void *user;
} Encoder;

static HINSTANCE g_module;
static const float g_rates[] = { 0.25f, 0.5f, 1.0f, 2.0f, 4.0f, 8.0f };
#define RATE_COUNT ((int)(sizeof(g_rates) / sizeof(g_rates[0])))

/* a 1x1 black PNG */
static const unsigned char g_png[] = {
    0x89, 0x50, 0x4e, 0x47, 0x0d, 0x0a, 0x1a, 0x0a, 0x00, 0x00, 0x00, 0x0d, 0x49, 0x48, 0x44, 0x52,
    0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x00, 0x00, 0x00, 0x00, 0x3a, 0x7e, 0x9b,
    0x55, 0x00, 0x00, 0x00, 0x0a, 0x49, 0x44, 0x41, 0x54, 0x78, 0x9c, 0x63, 0x60, 0x00, 0x00, 0x00,
    0x02, 0x00, 0x01, 0x48, 0xaf, 0xa4, 0x71, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4e, 0x44, 0xae,
    0x42, 0x60, 0x82
};
/* an MP4 file type box, all a recording holds */
static const unsigned char g_mp4[] = {
    0x00, 0x00, 0x00, 0x18, 'f', 't', 'y', 'p', 'i', 's', 'o', 'm', 0x00, 0x00, 0x02, 0x00,
    'i', 's', 'o', 'm', 'm', 'p', '4', '2'
};

BOOL WINAPI DllMain(HINSTANCE module, DWORD reason, LPVOID reserved)
{
    if (reason == DLL_PROCESS_ATTACH) {
        g_module = module;
        DisableThreadLibraryCalls(module);
    }
    return TRUE;
}

static bool WriteTempFile(const wchar_t *name, const void *data, DWORD size, wchar_t *path)
{
    DWORD written = 0;
    HANDLE f;
    if (GetTempPathW(MAX_PATH - 32, path) == 0)
        return false;
    wcscat(path, name);
    f = CreateFileW(path, GENERIC_WRITE, 0, NULL, CREATE_ALWAYS, FILE_ATTRIBUTE_NORMAL, NULL);
    if (f == INVALID_HANDLE_VALUE)
        return false;
    WriteFile(f, data, size, &written, NULL);
    CloseHandle(f);
    return written == size;
}

static void SetStatus(Player *p, int status)
{
    p->status = status;
    if (p->onStatus) p->onStatus(status, p->user);
}

/* Moves to an absolute position; reports the file change when the file differs, then the
 * position. Called with the lock held, on the caller's thread. */
static void MoveTo(Player *p, int64_t pos)
{
    int index;
    if (pos < 0) pos = 0;
    if (pos > p->count * FILE_LENGTH) pos = p->count * FILE_LENGTH;
    p->pos = pos;
    index = (int)(pos / FILE_LENGTH);
    if (index >= p->count) index = p->count - 1;
    if (index >= 0 && index != p->index) {
        p->index = index;
        if (p->onFileChange) p->onFileChange(p->paths[index], index * FILE_LENGTH, p->user);
    }
    if (p->onProgress) p->onProgress(pos, p->user);
}

/* The clock. Callbacks are made after the lock is released, so a callback never holds up the
 * caller's thread. */
static DWORD WINAPI ClockThread(LPVOID arg)
{
    Player *p = arg;
    while (!p->quit) {
        bool progress = false, atEnd = false, recDone = false;
        uint32_t recStatus = REC_FAILED;
        int64_t pos = 0, offset = 0;
        wchar_t *changed = NULL;
        float recProgress = -1.0f;
        CbTime onProgress; CbFileChange onFileChange; CbContinue onContinue;
        CbFloat onRecProgress; CbRecStatus onRecStatus; void *user;

        Sleep(TICK_MS);
        EnterCriticalSection(&p->lock);
        if (p->status == ST_STARTED && !p->waiting && !p->scrubbing && p->count > 0) {
            int index;
            p->pos += (int64_t)(p->rate * TICK_MS * 10000);
            if (p->pos >= p->count * FILE_LENGTH) {
                p->pos = p->count * FILE_LENGTH;
                p->waiting = true;
                atEnd = true;
            }
            index = (int)(p->pos / FILE_LENGTH);
            if (index < p->count && index != p->index) {
                p->index = index;
                offset = index * FILE_LENGTH;
                changed = _wcsdup(p->paths[index]);
            }
            pos = p->pos;
            progress = true;
        }
        if (p->recState == RS_ENCODING) {
            recProgress = (float)++p->recStep / STEPS;
            if (p->recStep >= STEPS) {
                if (WriteTempFile(L"DActionRecording.mp4", g_mp4, sizeof(g_mp4), p->recPath))
                    recStatus = REC_RECORDED;
                p->recState = RS_FINISHED;
                recDone = true;
            }
        }
        onProgress = p->onProgress; onFileChange = p->onFileChange; onContinue = p->onContinue;
        onRecProgress = p->onRecProgress; onRecStatus = p->onRecStatus; user = p->user;
        LeaveCriticalSection(&p->lock);

        if (changed) {
            if (onFileChange) onFileChange(changed, offset, user);
            free(changed);
        }
        if (progress && onProgress) onProgress(pos, user);
        if (atEnd && onContinue) onContinue(RESUME_END_OF_PLAYLIST, user);
        if (recProgress >= 0.0f && onRecProgress) onRecProgress(recProgress, user);
        if (recDone && onRecStatus) onRecStatus(recStatus, p->recPath, user);
    }
    return 0;
}

static void ClearPaths(Player *p)
{
    int i;
    for (i = 0; i < p->count; i++) free(p->paths[i]);
    free(p->paths);
    p->paths = NULL;
    p->count = 0;
    p->index = 0;
    p->pos = 0;
    p->waiting = false;
}

static void StopClock(Player *p)
{
    if (p->thread) {
        p->quit = 1;
        WaitForSingleObject(p->thread, INFINITE);
        CloseHandle(p->thread);
        p->thread = NULL;
    }
}

/* ---- service ---- */

EXPORT int32_t __cdecl DActionPlayerServiceStartup(void) { return 0; }

/* ---- player ---- */

EXPORT void *__cdecl DActionPlayerCreate(void)
{
    Player *p = calloc(1, sizeof(Player));
    if (!p) return NULL;
    InitializeCriticalSection(&p->lock);
    p->status = ST_CLOSED;
    p->rate = 1.0f;
    p->gamma = 10;
    p->visible = true;
    p->drawTitle = p->drawSpeed = p->drawTime = true;
    return p;
}

EXPORT void __cdecl DActionPlayerDelete(Player *p)
{
    if (!p) return;
    StopClock(p);
    ClearPaths(p);
    DeleteCriticalSection(&p->lock);
    free(p);
}

/* Stops the clock and the callbacks. The window stays with its parent, which destroys it. */
EXPORT void __cdecl DActionPlayerShutdown(Player *p)
{
    StopClock(p);
    EnterCriticalSection(&p->lock);
    ClearPaths(p);
    p->onStatus = NULL; p->onProgress = NULL; p->onRate = NULL; p->onContinue = NULL;
    p->onFileChange = NULL; p->onError = NULL; p->onFileInfo = NULL;
    p->onRecStatus = NULL; p->onRecProgress = NULL; p->onShot = NULL;
    p->status = ST_CLOSED;
    LeaveCriticalSection(&p->lock);
}

EXPORT void __cdecl DActionPlayerSetDelegate(Player *p, CbStatus status, CbTime progress, CbFloat rate,
    CbContinue continuePlaylist, CbFileChange fileChange, CbError error, CbFileInfo fileInfo,
    CbRecStatus recStatus, CbFloat recProgress, CbShot shot, void *user)
{
    EnterCriticalSection(&p->lock);
    p->onStatus = status; p->onProgress = progress; p->onRate = rate; p->onContinue = continuePlaylist;
    p->onFileChange = fileChange; p->onError = error; p->onFileInfo = fileInfo;
    p->onRecStatus = recStatus; p->onRecProgress = recProgress; p->onShot = shot;
    p->user = user;
    LeaveCriticalSection(&p->lock);
}

/* No callbacks from here: the program hooks up its side only after this returns. */
EXPORT HWND __cdecl DActionPlayerInitialize(Player *p, HWND parent, int32_t x, int32_t y, int32_t width, int32_t height)
{
    static ATOM cls = 0;
    if (!cls) {
        WNDCLASSW wc;
        memset(&wc, 0, sizeof(wc));
        wc.lpfnWndProc = DefWindowProcW;
        wc.hInstance = g_module;
        wc.hCursor = LoadCursor(NULL, IDC_ARROW);
        wc.hbrBackground = (HBRUSH)(COLOR_WINDOWTEXT + 1);
        wc.lpszClassName = L"DActionPlayerWindow";
        cls = RegisterClassW(&wc);
        if (!cls) return NULL;
    }
    p->hwnd = CreateWindowExW(0, L"DActionPlayerWindow", L"", WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS,
        x, y, width, height, parent, NULL, g_module, NULL);
    if (!p->hwnd) return NULL;
    p->status = ST_READY;
    p->quit = 0;
    if (!p->thread) p->thread = CreateThread(NULL, 0, ClockThread, p, 0, NULL);
    return p->hwnd;
}

EXPORT uint32_t __cdecl DActionPlayerCheckEncodingCapability(Player *p) { return 3; }

EXPORT bool __cdecl DActionPlayerClearPlaylist(Player *p)
{
    EnterCriticalSection(&p->lock);
    ClearPaths(p);
    LeaveCriticalSection(&p->lock);
    return true;
}

/* Asks for the info of every file, reports the first file, Opened and, when asked, Started. */
EXPORT int32_t __cdecl DActionPlayerSetPlaylist(Player *p, const wchar_t **paths, int32_t count, bool play)
{
    int i;
    if (count <= 0) return -1;
    EnterCriticalSection(&p->lock);
    ClearPaths(p);
    p->paths = calloc(count, sizeof(wchar_t *));
    for (i = 0; i < count; i++) p->paths[i] = _wcsdup(paths[i]);
    p->count = count;
    p->rate = 1.0f;
    for (i = 0; i < count; i++)
        if (p->onFileInfo) p->onFileInfo(p->paths[i], i, p->user);
    if (p->onFileChange) p->onFileChange(p->paths[0], 0, p->user);
    SetStatus(p, ST_OPENED);
    if (play) SetStatus(p, ST_STARTED);
    LeaveCriticalSection(&p->lock);
    return 0;
}

/* The answer to the EndOfPlaylist callback: that code stops at the end, anything else plays
 * the playlist again. */
EXPORT void __cdecl DActionPlayerContinuePlaylist(Player *p, uint64_t param)
{
    EnterCriticalSection(&p->lock);
    if (p->waiting) {
        p->waiting = false;
        if (param == RESUME_END_OF_PLAYLIST) SetStatus(p, ST_STOPPED);
        else MoveTo(p, 0);
    }
    LeaveCriticalSection(&p->lock);
}

EXPORT void __cdecl DActionPlayerSetFileInfo(Player *p, const wchar_t *path, uint32_t index, uint64_t recDate,
    const float *speeds, uint32_t speedCount, float rotateAngle, const float *stitchParameters, const wchar_t *title)
{
    /* nothing is drawn, so the labels and stitching data are not kept */
}

EXPORT void __cdecl DActionPlayerPlay(Player *p)
{
    EnterCriticalSection(&p->lock);
    if (p->count > 0) {
        if (p->pos >= p->count * FILE_LENGTH) MoveTo(p, 0);
        p->waiting = false;
        SetStatus(p, ST_STARTED);
    }
    LeaveCriticalSection(&p->lock);
}

EXPORT void __cdecl DActionPlayerPause(Player *p)
{
    EnterCriticalSection(&p->lock);
    if (p->status == ST_STARTED) SetStatus(p, ST_PAUSED);
    LeaveCriticalSection(&p->lock);
}

EXPORT void __cdecl DActionPlayerStop(Player *p)
{
    EnterCriticalSection(&p->lock);
    p->rate = 1.0f;
    p->waiting = false;
    if (p->count > 0) {
        MoveTo(p, 0);
        SetStatus(p, ST_STOPPED);
    }
    LeaveCriticalSection(&p->lock);
}

static void StepRate(Player *p, int step)
{
    int i = 0;
    EnterCriticalSection(&p->lock);
    while (i < RATE_COUNT - 1 && g_rates[i] < p->rate) i++;
    i += step;
    if (i >= 0 && i < RATE_COUNT) {
        p->rate = g_rates[i];
        if (p->onRate) p->onRate(p->rate, p->user);
    }
    LeaveCriticalSection(&p->lock);
}

EXPORT void __cdecl DActionPlayerFastForward(Player *p) { StepRate(p, 1); }
EXPORT void __cdecl DActionPlayerRewind(Player *p) { StepRate(p, -1); }

EXPORT void __cdecl DActionPlayerSetPosition(Player *p, int64_t hnsPosition)
{
    EnterCriticalSection(&p->lock);
    if (p->count > 0) {
        p->waiting = false;
        MoveTo(p, hnsPosition);
    }
    LeaveCriticalSection(&p->lock);
}

EXPORT bool __cdecl DActionPlayerGetPosition(Player *p, int64_t *hnsPosition, uint32_t *index, int64_t *hnsPositionInFile)
{
    bool ok;
    EnterCriticalSection(&p->lock);
    *hnsPosition = p->pos;
    *index = (uint32_t)p->index;
    *hnsPositionInFile = p->pos - p->index * FILE_LENGTH;
    ok = p->count > 0;
    LeaveCriticalSection(&p->lock);
    return ok;
}

EXPORT void __cdecl DActionPlayerEnableScrub(Player *p, bool scrub, bool finish, int64_t hnsPosition)
{
    EnterCriticalSection(&p->lock);
    p->scrubbing = scrub;
    if (finish && p->count > 0) MoveTo(p, hnsPosition);
    LeaveCriticalSection(&p->lock);
}

EXPORT void __cdecl DActionPlayerSetVisibility(Player *p, bool visible)
{
    p->visible = visible;
    if (p->hwnd) ShowWindow(p->hwnd, visible ? SW_SHOW : SW_HIDE);
}

EXPORT void __cdecl DActionPlayerRepaint(Player *p) { if (p->hwnd) InvalidateRect(p->hwnd, NULL, TRUE); }

EXPORT void __cdecl DActionPlayerResizeWindow(Player *p, int32_t width, int32_t height) { DActionPlayerRepaint(p); }

EXPORT void __cdecl DActionPlayerDragStart(Player *p, int32_t x, int32_t y) { }

EXPORT void __cdecl DActionPlayerDragMove(Player *p, int32_t dx, int32_t dy, int32_t x, int32_t y) { }

/* The zoom level starts over with each mapping. */
EXPORT void __cdecl DActionPlayerSetTableMode(Player *p, int32_t tableMode)
{
    p->tableMode = tableMode;
    p->zoom = 0;
}

EXPORT void __cdecl DActionPlayerZoom(Player *p, int32_t tableMode, bool zoomIn)
{
    p->tableMode = tableMode;
    if (zoomIn && p->zoom < ZOOM_MAX) p->zoom++;
    else if (!zoomIn && p->zoom > 0) p->zoom--;
}

EXPORT void __cdecl DActionPlayerGetZoomStatus(Player *p, bool *canZoomIn, bool *canZoomOut)
{
    *canZoomIn = p->zoom < ZOOM_MAX;
    *canZoomOut = p->zoom > 0;
}

EXPORT void __cdecl DActionPlayerSetRotateAngle(Player *p, float angle) { p->rotate = angle; }
EXPORT void __cdecl DActionPlayerGamma(Player *p, int32_t gamma) { p->gamma = gamma; }

EXPORT void __cdecl DActionPlayerUpdateRenderSettings(Player *p, bool drawTitle, bool drawSpeed, bool drawTime, const wchar_t *title)
{
    p->drawTitle = drawTitle;
    p->drawSpeed = drawSpeed;
    p->drawTime = drawTime;
}

EXPORT void __cdecl DActionPlayerUpdateDisplayDateFormat(Player *p, int32_t type) { p->dateFormat = type; }
EXPORT void __cdecl DActionPlayerUpdateDisplaySpeedFormat(Player *p, int32_t type) { p->speedFormat = type; }

/* ---- screenshot ---- */

EXPORT bool __cdecl DActionPlayerTakeScreenshot(Player *p, int64_t hnsPosition, uint32_t index, bool drawTitle,
    bool drawTime, bool drawSpeed, const wchar_t *title, uint64_t recDate, float speed)
{
    wchar_t path[MAX_PATH];
    bool ok;
    EnterCriticalSection(&p->lock);
    if (p->shotBusy) {
        LeaveCriticalSection(&p->lock);
        return false;
    }
    p->shotBusy = true;
    ok = WriteTempFile(L"DActionScreenshot.png", g_png, sizeof(g_png), path);
    if (p->onShot) p->onShot(ok, ok ? path : NULL, p->user);
    LeaveCriticalSection(&p->lock);
    return true;
}

EXPORT void __cdecl DActionPlayerCallbackScreenshotCompletion(Player *p) { p->shotBusy = false; }

/* ---- screen recording ---- */

EXPORT int64_t __cdecl DActionPlayerScreenRecordingStartCapture(Player *p, int64_t hnsPosition, bool drawTime,
    bool drawSpeed, bool drawTitle, uint32_t width, uint32_t height)
{
    int64_t result = -1;
    EnterCriticalSection(&p->lock);
    if (p->recState == RS_IDLE) {
        p->recState = RS_CAPTURING;
        result = 0;
    }
    LeaveCriticalSection(&p->lock);
    return result;
}

/* Reports Encoding now; the clock reports progress and then Recorded. */
EXPORT int64_t __cdecl DActionPlayerScreenRecordingStartEncoding(Player *p)
{
    int64_t result = -1;
    EnterCriticalSection(&p->lock);
    if (p->recState == RS_CAPTURING) {
        p->recState = RS_ENCODING;
        p->recStep = 0;
        if (p->onRecStatus) p->onRecStatus(REC_ENCODING, NULL, p->user);
        result = 0;
    }
    LeaveCriticalSection(&p->lock);
    return result;
}

EXPORT void __cdecl DActionPlayerScreenRecordingCancel(Player *p)
{
    EnterCriticalSection(&p->lock);
    if (p->recState == RS_CAPTURING || p->recState == RS_ENCODING) {
        p->recState = RS_FINISHED;
        if (p->onRecStatus) p->onRecStatus(REC_CANCELED, NULL, p->user);
    }
    LeaveCriticalSection(&p->lock);
}

EXPORT void __cdecl DActionPlayerScreenRecordingContinue(Player *p)
{
    EnterCriticalSection(&p->lock);
    p->recState = RS_IDLE;
    LeaveCriticalSection(&p->lock);
}

/* ---- equirectangular encoder ---- */

/* Copies the input to the output in STEPS parts, reporting progress after each. */
static DWORD WINAPI EncoderThread(LPVOID arg)
{
    Encoder *e = arg;
    char buffer[65536];
    bool ok = false;
    CbResult onResult;
    void *user;
    HANDLE in = CreateFileW(e->input, GENERIC_READ, FILE_SHARE_READ, NULL, OPEN_EXISTING, 0, NULL);
    HANDLE out = CreateFileW(e->output, GENERIC_WRITE, 0, NULL, CREATE_ALWAYS, 0, NULL);
    if (in != INVALID_HANDLE_VALUE && out != INVALID_HANDLE_VALUE) {
        LARGE_INTEGER size;
        int step;
        GetFileSizeEx(in, &size);
        ok = true;
        for (step = 1; ok && step <= STEPS; step++) {
            LONGLONG part = size.QuadPart * step / STEPS - size.QuadPart * (step - 1) / STEPS;
            while (ok && part > 0) {
                DWORD want = part > (LONGLONG)sizeof(buffer) ? sizeof(buffer) : (DWORD)part;
                DWORD got = 0, written = 0;
                ok = ReadFile(in, buffer, want, &got, NULL) && got > 0
                    && WriteFile(out, buffer, got, &written, NULL) && written == got;
                part -= got;
            }
            if (e->cancel) ok = false;
            if (ok) {
                if (e->onProgress) e->onProgress((float)step / STEPS, e->user);
                Sleep(TICK_MS);
            }
        }
    }
    if (in != INVALID_HANDLE_VALUE) CloseHandle(in);
    if (out != INVALID_HANDLE_VALUE) CloseHandle(out);
    if (!ok) DeleteFileW(e->output);

    /* the encoder may be started again from the result callback */
    onResult = e->onResult;
    user = e->user;
    InterlockedExchange(&e->busy, 0);
    if (onResult) onResult(ok, user);
    return 0;
}

EXPORT Encoder *__cdecl DActionEncoderCreate(Player *player) { return calloc(1, sizeof(Encoder)); }

EXPORT bool __cdecl DActionEncoderStart(Encoder *e, const wchar_t **inputFilePaths, int32_t count, const wchar_t *outputFilePath,
    int32_t width, int32_t height, int32_t gamma, float rotateAngle, CbFloat progress, CbResult result, void *user)
{
    if (count < 1 || !inputFilePaths[0] || !outputFilePath) return false;
    if (InterlockedCompareExchange(&e->busy, 1, 0) != 0) return false;
    if (e->thread) CloseHandle(e->thread);
    free(e->input);
    free(e->output);
    e->input = _wcsdup(inputFilePaths[0]);
    e->output = _wcsdup(outputFilePath);
    e->onProgress = progress;
    e->onResult = result;
    e->user = user;
    e->cancel = 0;
    e->thread = CreateThread(NULL, 0, EncoderThread, e, 0, NULL);
    if (!e->thread) {
        e->busy = 0;
        return false;
    }
    return true;
}

EXPORT void __cdecl DActionEncoderCancel(Encoder *e) { e->cancel = 1; }

EXPORT void __cdecl DActionEncoderDelete(Encoder *e)
{
    if (!e) return;
    if (e->thread) {
        e->cancel = 1;
        WaitForSingleObject(e->thread, INFINITE);
        CloseHandle(e->thread);
    }
    free(e->input);
    free(e->output);
    free(e);
}
