/*
 * Stand-in for the scanner's driver (CyberSc.dll): no scanner is driven. Sheets are binary PGM (P5)
 * or PPM (P6) files in the folder named by CYBERSC_PAPER, taken in name order; files whose names
 * begin with a dot are not sheets yet. A scanned sheet moves into scanned/, an unreadable or
 * rejected one into rejected/. Every call is logged to stderr as one line.
 * Callbacks come from short-lived threads: at exit Mono waits for native threads that entered managed code.
 * Built with: gcc -shared -fPIC -pthread -o libCyberSc.so CyberSc.c
 */
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

/* Field order of ScannerAPI.cs's CyberImg. */
typedef struct
{
    unsigned char *pIm;
    void *pCoef;
    void *pGamma;
    void *pTDens;
    void *pTSwap;
    int32_t lTime;
    int16_t wWidBy;
    int16_t wWid;
    int16_t wHei;
    int16_t wNoClr;
    uint8_t bPlanes;
    uint8_t bType;
    uint8_t bRet;
} CyberImg;

typedef void (*ScanDataCallback)(CyberImg *data);
typedef int (*ScanPartDataCallback)(CyberImg *data);
typedef void (*ErrorReportCallback)(uint32_t error, uintptr_t type);

/* ConfigSettings */
enum
{
    CV_CAL_STOPSCAN = 0, CV_CAL_SET_BW = 2, CV_CAL_GET_BW = 3, CV_CAL_SET_RESO = 4, CV_CAL_GET_RESO = 5,
    CV_CAL_STARTSCAN = 6, CV_CAL_GET_LIGHT = 7, CV_CAL_SET_LIGHT = 8, CV_CAL_GET_DEV = 9, CV_CAL_SET_DEV = 10,
    CV_CAL_FORCESCAN = 11, CV_CAL_PAPER = 24, CV_CAL_SET_GAMMA = 29, CV_CAL_GET_GAMMA = 30, CV_CAL_RECALIBRATE = 47
};

/* cvErrors */
enum { CV_SCANNER_NOT_CONNECTED = 0, CV_SCANNER_ERROR_CALIB = 1, CV_DEBUG = 6, CV_SCAN_ABORTED = 13 };

/* Colour modes, as Resolutions: 24-bit colour, 8-bit grey, 1-bit black and white. */
enum { MODE_COLOUR = 0, MODE_GREY = 1, MODE_BW = 2 };

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_wake = PTHREAD_COND_INITIALIZER;
static ScanDataCallback g_scanDone;
static ErrorReportCallback g_error;
static ScanPartDataCallback g_partDone;
static int *g_steps;
static int g_numSteps;
static int g_mode = MODE_COLOUR, g_threshold = 128, g_light, g_gamma, g_device = 1;
static int g_started, g_force, g_running, g_generation; /* g_force: look for a sheet now */
static char g_paper[4096];
static char g_configPath[4096];

static void log_call(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    fprintf(stderr, "[CyberSc stand-in] ");
    vfprintf(stderr, format, args);
    fprintf(stderr, "\n");
    va_end(args);
}

static int is_dir(const char *path)
{
    struct stat st;
    return path[0] && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static const char *paper_folder(void)
{
    return g_paper[0] ? g_paper : (getenv("CYBERSC_PAPER") ? getenv("CYBERSC_PAPER") : "");
}

/* Name of the first waiting sheet in folder, into name; 0 when none waits. */
static int waiting_sheet(const char *folder, char *name, size_t size)
{
    DIR *dir = opendir(folder);
    struct dirent *entry;
    char path[8192];
    struct stat st;
    int found = 0;
    if (!dir)
        return 0;
    while ((entry = readdir(dir)) != NULL)
    {
        if (entry->d_name[0] == '.')
            continue;
        snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
        if (stat(path, &st) != 0 || !S_ISREG(st.st_mode))
            continue;
        if (!found || strcmp(entry->d_name, name) < 0)
        {
            snprintf(name, size, "%s", entry->d_name);
            found = 1;
        }
    }
    closedir(dir);
    return found;
}

/* Moves folder/name into folder/subfolder/name. */
static void move_sheet(const char *folder, const char *name, const char *subfolder)
{
    char from[8192], to[8192];
    snprintf(to, sizeof to, "%s/%s", folder, subfolder);
    mkdir(to, 0755);
    snprintf(from, sizeof from, "%s/%s", folder, name);
    snprintf(to, sizeof to, "%s/%s/%s", folder, subfolder, name);
    rename(from, to);
}

static void report(ErrorReportCallback error, uint32_t code, const char *text)
{
    if (error)
        error(code, (uintptr_t)text);
}

static int read_number(FILE *file)
{
    int c, value = 0;
    while ((c = fgetc(file)) != EOF && (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '#'))
        if (c == '#')
            while ((c = fgetc(file)) != EOF && c != '\n')
                ;
    if (c < '0' || c > '9')
        return -1;
    for (; c >= '0' && c <= '9'; c = fgetc(file))
        value = value * 10 + (c - '0');
    return value;
}

/* Reads a binary PGM or PPM as RGB bytes, top row first; NULL when it is not one. */
static unsigned char *read_sheet(const char *path, int *width, int *height)
{
    FILE *file = fopen(path, "rb");
    unsigned char *rgb = NULL, *raw = NULL;
    int channels, maxval;
    size_t count, i;
    char magic[2];
    if (!file)
        return NULL;
    if (fread(magic, 1, 2, file) == 2 && magic[0] == 'P' && (magic[1] == '5' || magic[1] == '6'))
    {
        channels = magic[1] == '6' ? 3 : 1;
        *width = read_number(file);
        *height = read_number(file);
        maxval = read_number(file);
        if (*width > 0 && *height > 0 && *width <= 32767 && *height <= 32767 && maxval > 0 && maxval <= 255)
        {
            count = (size_t)*width * *height;
            raw = malloc(count * channels);
            rgb = malloc(count * 3);
            if (raw && rgb && fread(raw, channels, count, file) == count)
            {
                for (i = 0; i < count * 3; i++)
                    rgb[i] = (unsigned char)(raw[channels == 3 ? i : i / 3] * 255 / maxval);
            }
            else
            {
                free(rgb);
                rgb = NULL;
            }
            free(raw);
        }
    }
    fclose(file);
    return rgb;
}

/* Rows first to last of the sheet, stored bottom-up in the device's layout for mode. */
static CyberImg make_image(const unsigned char *rgb, int width, int first, int last, int mode, int threshold)
{
    CyberImg img;
    int bits = mode == MODE_COLOUR ? 24 : mode == MODE_GREY ? 8 : 1;
    int rows = last - first, x, y;
    memset(&img, 0, sizeof img);
    img.wWidBy = (int16_t)((width * bits + 31) / 32 * 4);
    img.wWid = (int16_t)width;
    img.wHei = (int16_t)rows;
    img.wNoClr = mode == MODE_COLOUR ? 3 : 1;
    img.bPlanes = (uint8_t)bits;
    img.pIm = calloc((size_t)img.wWidBy * rows, 1);
    for (y = 0; y < rows; y++)
    {
        const unsigned char *src = rgb + (size_t)(first + y) * width * 3;
        unsigned char *dst = img.pIm + (size_t)(rows - 1 - y) * img.wWidBy;
        for (x = 0; x < width; x++)
        {
            int r = src[3 * x], g = src[3 * x + 1], b = src[3 * x + 2];
            int grey = (299 * r + 587 * g + 114 * b) / 1000;
            if (mode == MODE_COLOUR)
            {
                dst[3 * x] = (unsigned char)b;
                dst[3 * x + 1] = (unsigned char)g;
                dst[3 * x + 2] = (unsigned char)r;
            }
            else if (mode == MODE_GREY)
                dst[x] = (unsigned char)grey;
            else if (grey > threshold)
                dst[x / 8] |= (unsigned char)(0x80 >> (x % 8));
        }
    }
    return img;
}

static long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000L + ts.tv_nsec / 1000000L;
}

/* Scans folder/name with the settings of the moment; no lock is held while a callback runs. */
static void scan_sheet(const char *folder, const char *name)
{
    char path[8192], message[8192];
    int width, height, mode, threshold, dpi, numSteps, *steps = NULL, i, first;
    ScanDataCallback scanDone;
    ScanPartDataCallback partDone;
    ErrorReportCallback error;
    unsigned char *rgb;
    long start = now_ms();

    pthread_mutex_lock(&g_lock);
    mode = g_mode;
    threshold = g_threshold;
    dpi = g_device == 3 ? 300 : 200;
    scanDone = g_scanDone;
    partDone = g_partDone;
    error = g_error;
    numSteps = partDone ? g_numSteps : 0;
    if (numSteps > 0)
    {
        steps = malloc(sizeof(int) * numSteps);
        memcpy(steps, g_steps, sizeof(int) * numSteps);
    }
    pthread_mutex_unlock(&g_lock);

    snprintf(path, sizeof path, "%s/%s", folder, name);
    rgb = read_sheet(path, &width, &height);
    if (!rgb)
    {
        move_sheet(folder, name, "rejected");
        snprintf(message, sizeof message, "Not a readable PGM/PPM sheet: %s", name);
        report(error, CV_DEBUG, message);
        free(steps);
        return;
    }
    move_sheet(folder, name, "scanned");

    for (i = 0, first = 0; first < height; i++)
    {
        int whole = numSteps == 0 || i == numSteps - 1, more = 1;
        int last = whole ? height : first + (int)(steps[i] * dpi / 25.4 + 0.5);
        CyberImg img;
        if (last > height)
            last = height;
        if (last <= first)
            break;
        img = make_image(rgb, width, first, last, mode, threshold);
        img.lTime = (int32_t)(now_ms() - start);
        if (numSteps > 0)
            more = partDone(&img);
        else if (scanDone)
            scanDone(&img);
        free(img.pIm);
        first = last;
        if (!more || whole)
            break;
    }
    free(rgb);
    free(steps);
}

/* One short-lived thread's callbacks: a sheet's scan when name is set, else the not-connected report. */
typedef struct
{
    const char *folder, *name;
    ErrorReportCallback error;
} Callbacks;

static void *callback_thread(void *arg)
{
    Callbacks *callbacks = arg;
    if (callbacks->name)
        scan_sheet(callbacks->folder, callbacks->name);
    else
        report(callbacks->error, CV_SCANNER_NOT_CONNECTED, NULL);
    return NULL;
}

/* Makes the callbacks on a thread that ends when they are done, and waits for it. */
static void run_callbacks(const char *folder, const char *name, ErrorReportCallback error)
{
    Callbacks callbacks = { folder, name, error };
    pthread_t thread;
    if (pthread_create(&thread, NULL, callback_thread, &callbacks) == 0)
        pthread_join(thread, NULL);
}

static void *device_thread(void *arg)
{
    int generation = (int)(intptr_t)arg, reported = 0;
    char folder[4096], name[4096];
    for (;;)
    {
        struct timespec until;
        int scan;
        ErrorReportCallback error;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_nsec += 100000000L;
        if (until.tv_nsec >= 1000000000L)
        {
            until.tv_sec++;
            until.tv_nsec -= 1000000000L;
        }
        pthread_mutex_lock(&g_lock);
        if (generation == g_generation && !g_force)
            pthread_cond_timedwait(&g_wake, &g_lock, &until);
        if (generation != g_generation)
        {
            pthread_mutex_unlock(&g_lock);
            return NULL;
        }
        scan = g_started;
        g_force = 0;
        error = g_error;
        snprintf(folder, sizeof folder, "%s", g_paper);
        pthread_mutex_unlock(&g_lock);

        if (!is_dir(folder))
        {
            if (!reported)
                run_callbacks(folder, NULL, error);
            reported = 1;
            continue;
        }
        reported = 0;
        if (scan && waiting_sheet(folder, name, sizeof name))
            run_callbacks(folder, name, error);
    }
}

int ScInit(ScanDataCallback scanDone, ErrorReportCallback error)
{
    const char *paper = getenv("CYBERSC_PAPER");
    pthread_t thread;
    log_call("ScInit(scanDone=%p, error=%p) paper=%s", (void *)scanDone, (void *)error, paper ? paper : "(unset)");
    if (!paper || !is_dir(paper))
        return 0;
    pthread_mutex_lock(&g_lock);
    g_scanDone = scanDone;
    g_error = error;
    snprintf(g_paper, sizeof g_paper, "%s", paper);
    if (!g_running)
    {
        g_running = 1;
        pthread_create(&thread, NULL, device_thread, (void *)(intptr_t)g_generation);
        pthread_detach(thread);
    }
    pthread_mutex_unlock(&g_lock);
    /* hardware 1, driver 2, DLL 3 */
    return 0x030201;
}

int ScSetupPartScan(int *steps, int numSteps, ScanPartDataCallback partDone)
{
    int i;
    log_call("ScSetupPartScan(numSteps=%d, partDone=%p)", numSteps, (void *)partDone);
    pthread_mutex_lock(&g_lock);
    free(g_steps);
    g_steps = NULL;
    g_numSteps = numSteps > 0 && partDone ? numSteps : 0;
    g_partDone = g_numSteps ? partDone : NULL;
    if (g_numSteps)
    {
        g_steps = malloc(sizeof(int) * numSteps);
        for (i = 0; i < numSteps; i++)
            g_steps[i] = steps[i];
    }
    pthread_mutex_unlock(&g_lock);
    return 1;
}

int ScSCalibrate(int code, uint32_t param)
{
    int result = 0, calibrated = -1;
    char name[4096], folder[4096];
    ErrorReportCallback error;
    log_call("ScSCalibrate(code=%d, param=%u)", code, param);
    pthread_mutex_lock(&g_lock);
    snprintf(folder, sizeof folder, "%s", paper_folder());
    error = g_error;
    switch (code)
    {
    case CV_CAL_STOPSCAN: g_started = 0; break;
    case CV_CAL_STARTSCAN: g_started = 1; pthread_cond_broadcast(&g_wake); break;
    case CV_CAL_SET_BW: g_threshold = (int)param; break;
    case CV_CAL_GET_BW: result = g_threshold; break;
    case CV_CAL_SET_RESO:
        if (param == 2)
            g_mode = MODE_BW;
        else if (param == 1 || param == 128)
            g_mode = MODE_GREY;
        else if (param == 0 || param == 96)
            g_mode = MODE_COLOUR;
        break;
    case CV_CAL_GET_RESO: result = g_mode; break;
    case CV_CAL_SET_LIGHT: g_light = (int)param; break;
    case CV_CAL_GET_LIGHT: result = g_light; break;
    case CV_CAL_SET_GAMMA: g_gamma = (int)param; break;
    case CV_CAL_GET_GAMMA: result = g_gamma; break;
    case CV_CAL_SET_DEV:
        if (param == 1 || param == 3)
            g_device = (int)param;
        break;
    case CV_CAL_GET_DEV: result = g_device; break;
    case CV_CAL_PAPER: result = waiting_sheet(folder, name, sizeof name); break;
    case CV_CAL_FORCESCAN: g_force = 1; pthread_cond_broadcast(&g_wake); break;
    case CV_CAL_RECALIBRATE:
        calibrated = waiting_sheet(folder, name, sizeof name);
        if (calibrated)
            move_sheet(folder, name, "scanned");
        result = calibrated;
        break;
    }
    pthread_mutex_unlock(&g_lock);
    if (calibrated == 0)
        report(error, CV_SCANNER_ERROR_CALIB, NULL);
    return result;
}

void ScRejectPaper(void)
{
    char name[4096], folder[4096];
    ErrorReportCallback error;
    log_call("ScRejectPaper()");
    pthread_mutex_lock(&g_lock);
    snprintf(folder, sizeof folder, "%s", paper_folder());
    error = g_error;
    if (waiting_sheet(folder, name, sizeof name))
        move_sheet(folder, name, "rejected");
    pthread_mutex_unlock(&g_lock);
    report(error, CV_SCAN_ABORTED, NULL);
}

void ScSConfigPath(const char *configDir)
{
    log_call("ScSConfigPath(configDir=%s)", configDir ? configDir : "(null)");
    pthread_mutex_lock(&g_lock);
    snprintf(g_configPath, sizeof g_configPath, "%s", configDir ? configDir : "");
    pthread_mutex_unlock(&g_lock);
}

void ScPOff(void)
{
    log_call("ScPOff()");
    pthread_mutex_lock(&g_lock);
    g_generation++;
    g_running = 0;
    g_started = 0;
    g_scanDone = NULL;
    g_error = NULL;
    g_partDone = NULL;
    g_numSteps = 0;
    g_paper[0] = 0;
    pthread_cond_broadcast(&g_wake);
    pthread_mutex_unlock(&g_lock);
}
