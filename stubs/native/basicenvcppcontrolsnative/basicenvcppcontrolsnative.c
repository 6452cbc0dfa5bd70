/* Stand-in for the native UI library BasicEnvCppControlsNative.dll (the renderer of the Cpp*
 * controls of the presentation layer; its 328 entry points are declared in
 * src/PRIROLOR.BasicEnv/Presentation/CppExternal.cs). Nothing is drawn: every control keeps its
 * handle, parent, type name, position, size, visibility, enabled state, text, font and the last
 * values each Set/Add/Draw call gave it, and the Get calls answer from that state. Text is measured
 * with a fixed-width rule: a character is 0.7 x the point size wide and a line 1.6 x the point size
 * high (7 and 16 pixels for the default Tahoma 10). Every call returns 0 for an unknown handle and 1
 * otherwise, as the managed side expects. With the environment variable CPPNATIVE_TRACE=1 each call
 * that gives a control something is printed to stderr, e.g.
 *   cppnative #3 BasicEnvCppLabel SetText(text="12.3 dB")
 * Strings of CharSet.Unicode imports arrive as UTF-16, those of the Ansi ones as UTF-8 (Mono). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <stdarg.h>
#include <pthread.h>

typedef struct { int32_t x, y; } POINT32;
typedef struct { int32_t left, top, right, bottom; } RECT32;

#define MAX_CONTROLS 65535
#define MAX_ARGS 16

/* One remembered call: its property name, the values keying it (row, column, index ...) and the
 * values given. */
struct call {
    const char *prop;
    int nkey;
    const char *fn;             /* the entry point, without "Cpp" */
    int n;
    const char *names[MAX_ARGS];
    double num[MAX_ARGS];
    char *str[MAX_ARGS];
    int is_str[MAX_ARGS];
    int is_ptr[MAX_ARGS];
};

struct record {
    struct record *next;
    char *key;
    int n;
    double num[MAX_ARGS];
    char *str;
};

struct control {
    int used;
    int parent;                 /* handle of the parent control, 0 for a top-level one */
    void *parent_hwnd;          /* the window handle given as parent */
    char *type;
    char *name;
    int x, y, width, height;
    int visible, enabled, focused, captured, multiline;
    char *text;                 /* UTF-8 */
    char *face;
    float point_size;
    int bold, italic, underline;
    void *callback_window;
    struct record *records;
};

static struct control controls[MAX_CONTROLS + 1];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int trace = -1;

static struct control *control_of(void *h)
{
    intptr_t i = (intptr_t)h;
    if (i <= 0 || i > MAX_CONTROLS || !controls[i].used) return NULL;
    return &controls[i];
}

static int handle_of(struct control *c) { return (int)(c - controls); }

static int tracing(void)
{
    if (trace < 0) { const char *t = getenv("CPPNATIVE_TRACE"); trace = t && *t && strcmp(t, "0") != 0; }
    return trace;
}

static void say(struct control *c, const char *fmt, ...)
{
    va_list ap;
    if (!tracing()) return;
    va_start(ap, fmt);
    fprintf(stderr, "cppnative #%d %s ", c ? handle_of(c) : 0, c && c->type ? c->type : "-");
    vfprintf(stderr, fmt, ap);
    fputc('\n', stderr);
    va_end(ap);
}

/* UTF-16 (as Mono passes CharSet.Unicode strings) to a new UTF-8 string. */
static char *utf8_of(const uint16_t *w)
{
    size_t n = 0;
    char *out, *o;
    if (!w) return NULL;
    while (w[n]) n++;
    o = out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

/* Writes UTF-8 text as UTF-16 into buf of n characters (n == 0: only counts); returns the count. */
static int utf16_put(uint16_t *buf, int n, const char *s)
{
    int i = 0;
    while (s && *s) {
        unsigned char c = *s++;
        uint32_t u = c;
        if (c >= 0xF0) { u = (c & 7) << 18; u |= (*s++ & 0x3F) << 12; u |= (*s++ & 0x3F) << 6; u |= (*s++ & 0x3F); }
        else if (c >= 0xE0) { u = (c & 15) << 12; u |= (*s++ & 0x3F) << 6; u |= (*s++ & 0x3F); }
        else if (c >= 0xC0) { u = (c & 31) << 6; u |= (*s++ & 0x3F); }
        if (u >= 0x10000) {
            if (buf && i + 2 < n) { u -= 0x10000; buf[i] = 0xD800 + (u >> 10); buf[i + 1] = 0xDC00 + (u & 0x3FF); }
            i += 2;
        } else {
            if (buf && i + 1 < n) buf[i] = (uint16_t)u;
            i++;
        }
    }
    if (buf && n > 0) buf[i < n ? i : n - 1] = 0;
    return i;
}

/* A UTF-16 copy for an 'out string': the marshaller frees it. */
static uint16_t *utf16_dup(const char *s)
{
    int n = utf16_put(NULL, 0, s) + 1;
    uint16_t *w = malloc(n * sizeof(uint16_t));
    utf16_put(w, n, s);
    return w;
}

/* Characters of a UTF-8 string (code points). */
static int chars_of(const char *s, int len)
{
    int n = 0;
    for (int i = 0; i < len && s[i]; i++) if ((s[i] & 0xC0) != 0x80) n++;
    return n;
}

static int char_width(struct control *c) { return (int)(c->point_size * 0.7f + 0.5f); }
static int line_height(struct control *c) { return (int)(c->point_size * 1.6f + 0.5f); }

/* Widest line of s (lines end at '\n'), in pixels. */
static int text_width(struct control *c, const char *s)
{
    int widest = 0;
    while (s && *s) {
        const char *e = strchr(s, '\n');
        int len = e ? (int)(e - s) : (int)strlen(s);
        int w = chars_of(s, len) * char_width(c);
        if (w > widest) widest = w;
        s = e ? e + 1 : NULL;
    }
    return widest;
}

/* Lines that s takes when words are wrapped at width pixels (width <= 0: no wrapping). */
static int text_lines(struct control *c, const char *s, int width)
{
    int lines = 0;
    int per_line = width > 0 ? width / (char_width(c) > 0 ? char_width(c) : 1) : 0;
    if (!s || !*s) return 0;
    while (s) {
        const char *e = strchr(s, '\n');
        int len = e ? (int)(e - s) : (int)strlen(s);
        int n = chars_of(s, len);
        if (per_line <= 0 || n <= per_line) lines++;
        else {
            /* greedy word wrap */
            int col = 0, word = 0;
            lines++;
            for (int i = 0; i <= len; i++) {
                int end = i == len || s[i] == ' ';
                if (i < len && (s[i] & 0xC0) != 0x80 && s[i] != ' ') word++;
                if (end && word) {
                    if (col && col + 1 + word > per_line) { lines++; col = 0; }
                    while (word > per_line) { lines++; word -= per_line; }
                    col += (col ? 1 : 0) + word;
                    word = 0;
                }
            }
        }
        s = e ? e + 1 : NULL;
    }
    return lines;
}

/* Position of the control on the screen: its location plus those of its parents. */
static void screen_origin(struct control *c, int *x, int *y)
{
    *x = 0; *y = 0;
    for (int depth = 0; c && depth < 64; depth++) {
        *x += c->x; *y += c->y;
        c = c->parent ? &controls[c->parent] : NULL;
    }
}

static void arg_num(struct call *k, const char *name, double v)
{
    if (k->n >= MAX_ARGS) return;
    k->names[k->n] = name; k->num[k->n] = v; k->str[k->n] = NULL; k->is_str[k->n] = 0; k->is_ptr[k->n] = 0; k->n++;
}

static void arg_str(struct call *k, const char *name, char *s)
{
    if (k->n >= MAX_ARGS) { free(s); return; }
    k->names[k->n] = name; k->num[k->n] = 0; k->str[k->n] = s; k->is_str[k->n] = 1; k->is_ptr[k->n] = 0; k->n++;
}

static void arg_ptr(struct call *k, const char *name, const void *p)
{
    if (k->n >= MAX_ARGS) return;
    k->names[k->n] = name; k->num[k->n] = (double)(intptr_t)p; k->str[k->n] = NULL; k->is_str[k->n] = 0; k->is_ptr[k->n] = 1; k->n++;
}

static char *record_key(const char *prop, int nkey, const double *keys)
{
    char buf[256];
    int o = snprintf(buf, sizeof buf, "%s", prop);
    for (int i = 0; i < nkey && o < (int)sizeof buf; i++) o += snprintf(buf + o, sizeof buf - o, "%s%g", i ? "," : "[", keys[i]);
    if (nkey && o < (int)sizeof buf - 1) { buf[o++] = ']'; buf[o] = 0; }
    return strdup(buf);
}

/* Keeps the values of a call on the control (replacing those of the last call with the same key)
 * and traces it. */
static void remember(struct control *c, struct call *k)
{
    char *key = record_key(k->prop, k->nkey, k->num);
    struct record *r;
    pthread_mutex_lock(&lock);
    for (r = c->records; r && strcmp(r->key, key); r = r->next) ;
    if (!r) { r = calloc(1, sizeof *r); r->key = key; r->next = c->records; c->records = r; }
    else free(key);
    free(r->str);
    r->str = NULL;
    r->n = 0;
    for (int i = k->nkey; i < k->n; i++) {
        if (k->is_str[i]) { if (!r->str && k->str[i]) r->str = strdup(k->str[i]); }
        else if (!k->is_ptr[i]) r->num[r->n++] = k->num[i];
    }
    pthread_mutex_unlock(&lock);
    if (tracing()) {
        char line[2048];
        int o = snprintf(line, sizeof line, "%s(", k->fn);
        for (int i = 0; i < k->n && o < (int)sizeof line; i++) {
            if (k->is_str[i]) o += snprintf(line + o, sizeof line - o, "%s%s=\"%s\"", i ? ", " : "", k->names[i], k->str[i] ? k->str[i] : "");
            else if (k->is_ptr[i]) o += snprintf(line + o, sizeof line - o, "%s%s=[...]", i ? ", " : "", k->names[i]);
            else o += snprintf(line + o, sizeof line - o, "%s%s=%g", i ? ", " : "", k->names[i], k->num[i]);
        }
        if (o < (int)sizeof line) snprintf(line + o, sizeof line - o, ")");
        say(c, "%s", line);
    }
    for (int i = 0; i < k->n; i++) free(k->str[i]);
}

/* The values last given under prop (and the key values): n numbers into v, a copy of the text
 * into *s (to be freed). */
static void recall(struct control *c, const char *prop, int nkey, ...)
{
    double keys[MAX_ARGS], *v;
    const char **s;
    int n;
    va_list ap;
    va_start(ap, nkey);
    for (int i = 0; i < nkey; i++) keys[i] = va_arg(ap, double);
    v = va_arg(ap, double *);
    n = va_arg(ap, int);
    s = va_arg(ap, const char **);
    va_end(ap);
    char *key = record_key(prop, nkey, keys);
    pthread_mutex_lock(&lock);
    for (struct record *r = c->records; r; r = r->next)
        if (!strcmp(r->key, key)) {
            for (int i = 0; i < n && i < r->n; i++) v[i] = r->num[i];
            *s = r->str ? strdup(r->str) : NULL;   /* a copy: the record may change */
            break;
        }
    pthread_mutex_unlock(&lock);
    free(key);
}

static double recalled(struct control *c, const char *prop, double otherwise)
{
    double v[1] = {otherwise};
    const char *s = NULL;
    recall(c, prop, 0, v, 1, &s);
    free((void *)s);
    return v[0];
}

/* ---- creation and the window handle ---- */

static int create(void *hWndParent, const uint16_t *typeName, const uint16_t *winName, void **cppControl)
{
    int h = 0;
    pthread_mutex_lock(&lock);
    for (int i = 1; i <= MAX_CONTROLS; i++) if (!controls[i].used) { h = i; break; }
    if (h) {
        struct control *c = &controls[h];
        memset(c, 0, sizeof *c);
        c->used = 1;
        c->parent_hwnd = hWndParent;
        c->parent = control_of(hWndParent) ? (int)(intptr_t)hWndParent : 0;   /* a control's window handle is its handle */
        c->type = utf8_of(typeName);
        c->name = utf8_of(winName);
        c->visible = 1;
        c->enabled = 1;
        c->face = strdup("Tahoma");
        c->point_size = 10;
    }
    pthread_mutex_unlock(&lock);
    if (cppControl) *cppControl = (void *)(intptr_t)h;
    if (!h) return 0;
    say(&controls[h], "created, parent %s%ld%s%s%s", controls[h].parent ? "#" : "window ", (long)(intptr_t)hWndParent,
        controls[h].name ? " name \"" : "", controls[h].name ? controls[h].name : "", controls[h].name ? "\"" : "");
    return 1;
}

int CppCreateControl(void *hWndParent, const uint16_t *typeName, void **cppControl) { return create(hWndParent, typeName, NULL, cppControl); }
int CppCreateButton(void *hWndParent, const uint16_t *typeName, const uint16_t *winName, void **cppControl) { return create(hWndParent, typeName, winName, cppControl); }
int CppCreateForm(const uint16_t *typeName, void **cppControl) { return create(NULL, typeName, NULL, cppControl); }

int CppDestroyControl(void *cppControl)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    say(c, "destroyed");
    pthread_mutex_lock(&lock);
    for (struct record *r = c->records, *next; r; r = next) { next = r->next; free(r->key); free(r->str); free(r); }
    free(c->type); free(c->name); free(c->text); free(c->face);
    memset(c, 0, sizeof *c);
    pthread_mutex_unlock(&lock);
    return 1;
}

int CppGethWnd(void *cppControl, void **hWnd)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *hWnd = cppControl;
    return 1;
}

int CppSetParent(void *cppControl, void *hWndParent)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->parent_hwnd = hWndParent;
    c->parent = control_of(hWndParent) && hWndParent != cppControl ? (int)(intptr_t)hWndParent : 0;
    say(c, "SetParent(%ld)", (long)(intptr_t)hWndParent);
    return 1;
}

int CppSetCallbackWindow(void *cppControl, void *hWndCallback)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->callback_window = hWndCallback;
    return 1;
}

/* ---- position, size, state ---- */

int CppSetLocation(void *cppControl, int32_t x, int32_t y)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->x = x; c->y = y;
    say(c, "SetLocation(%d, %d)", x, y);
    return 1;
}

int CppGetLocation(void *cppControl, int32_t *x, int32_t *y)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *x = c->x; *y = c->y;
    return 1;
}

int CppSetSize(void *cppControl, int32_t width, int32_t height)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->width = width; c->height = height;
    say(c, "SetSize(%d, %d)", width, height);
    return 1;
}

int CppGetSize(void *cppControl, int32_t *width, int32_t *height)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *width = c->width; *height = c->height;
    return 1;
}

int CppSetBounds(void *cppControl, int32_t x, int32_t y, int32_t width, int32_t height)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->x = x; c->y = y; c->width = width; c->height = height;
    say(c, "SetBounds(%d, %d, %d, %d)", x, y, width, height);
    return 1;
}

int CppGetClientSize(void *cppControl, int32_t *width, int32_t *height)
{
    return CppGetSize(cppControl, width, height);
}

int CppGetClientRectangle(void *cppControl, int32_t *x, int32_t *y, int32_t *width, int32_t *height)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *x = 0; *y = 0; *width = c->width; *height = c->height;
    return 1;
}

int CppSetVisible(void *cppControl, int32_t visible)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->visible = visible != 0;
    say(c, "SetVisible(%d)", c->visible);
    return 1;
}

int CppGetVisible(void *cppControl, int32_t *isVisible)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *isVisible = c->visible;
    return 1;
}

int CppSetEnabled(void *cppControl, int32_t enable)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->enabled = enable != 0;
    say(c, "SetEnabled(%d)", c->enabled);
    return 1;
}

int CppGetEnabled(void *cppControl, int32_t *isEnabled)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *isEnabled = c->enabled;
    return 1;
}

/* One control of the process has the focus. */
int CppSetFocus(void *cppControl)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    pthread_mutex_lock(&lock);
    for (int i = 1; i <= MAX_CONTROLS; i++) controls[i].focused = 0;
    c->focused = 1;
    pthread_mutex_unlock(&lock);
    say(c, "SetFocus()");
    return 1;
}

int CppGetFocused(void *cppControl, int32_t *hasFocus)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *hasFocus = c->focused;
    return 1;
}

int CppSetCapture(void *cppControl, int32_t capture)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->captured = capture != 0;
    return 1;
}

int CppGetCapture(void *cppControl, int32_t *isCaptured)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *isCaptured = c->captured;
    return 1;
}

int CppSetMultiLine(void *cppControl, int32_t newValue)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    c->multiline = newValue != 0;
    say(c, "SetMultiLine(%d)", c->multiline);
    return 1;
}

/* ---- text and font ---- */

int CppSetText(void *cppControl, const uint16_t *text)
{
    struct control *c = control_of(cppControl);
    char *t = utf8_of(text);
    if (!c) { free(t); return 0; }
    pthread_mutex_lock(&lock);
    free(c->text);
    c->text = t;
    pthread_mutex_unlock(&lock);
    say(c, "SetText(\"%s\")", t ? t : "");
    return 1;
}

int CppGetText(void *cppControl, uint16_t *str, int32_t length)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    pthread_mutex_lock(&lock);
    utf16_put(str, length, c->text ? c->text : "");
    pthread_mutex_unlock(&lock);
    return 1;
}

int CppGetTextLength(void *cppControl, int32_t *length)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *length = utf16_put(NULL, 0, c->text);
    return 1;
}

int CppGetTextWidth(void *cppControl, int32_t *width)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *width = text_width(c, c->text);
    return 1;
}

int CppGetNewTextWidth(void *cppControl, const uint16_t *newText, int32_t *width)
{
    struct control *c = control_of(cppControl);
    char *t = utf8_of(newText);
    if (!c) { free(t); return 0; }
    *width = text_width(c, t);
    free(t);
    return 1;
}

/* The widest of the texts joined by delimiter. */
int CppGetMaxTextWidth(void *cppControl, const uint16_t *texts, const uint16_t *delimiter, int32_t *width)
{
    struct control *c = control_of(cppControl);
    char *t = utf8_of(texts), *d = utf8_of(delimiter);
    if (!c) { free(t); free(d); return 0; }
    *width = 0;
    for (char *p = t; p; ) {
        char *e = d && *d ? strstr(p, d) : NULL;
        if (e) *e = 0;
        int w = text_width(c, p);
        if (w > *width) *width = w;
        p = e ? e + strlen(d) : NULL;
    }
    free(t); free(d);
    return 1;
}

/* Lines of the control's text: wrapped at the control's width when it is multi-line. */
int CppGetNoOfLines(void *cppControl, int32_t *theValue)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *theValue = text_lines(c, c->text, c->multiline ? c->width : 0);
    return 1;
}

int CppGetTextHeight(void *cppControl, int32_t *theValue)
{
    struct control *c = control_of(cppControl);
    int lines;
    if (!c) return 0;
    lines = text_lines(c, c->text, c->multiline ? c->width : 0);
    *theValue = (lines > 0 ? lines : 1) * line_height(c);
    return 1;
}

int CppFormatMultipleLines(void *cppControl, const uint16_t *texts, int32_t width, int32_t *lines)
{
    struct control *c = control_of(cppControl);
    char *t = utf8_of(texts);
    if (!c) { free(t); return 0; }
    *lines = text_lines(c, t, width);
    free(t);
    return 1;
}

static int set_font(const char *what, void *cppControl, const uint16_t *faceName, float *pointSize, int32_t bold, int32_t italic, int32_t underline)
{
    struct control *c = control_of(cppControl);
    char *f = utf8_of(faceName);
    if (!c) { free(f); return 0; }
    pthread_mutex_lock(&lock);
    if (f) { free(c->face); c->face = f; }
    if (pointSize && *pointSize > 0) c->point_size = *pointSize;
    c->bold = bold; c->italic = italic; c->underline = underline;
    pthread_mutex_unlock(&lock);
    say(c, "%s(\"%s\", %g, bold=%d, italic=%d, underline=%d)", what, c->face, c->point_size, bold, italic, underline);
    return 1;
}

int CppSetFont(void *cppControl, const uint16_t *faceName, float *pointSize, int32_t bold, int32_t italic, int32_t underline)
{
    return set_font("SetFont", cppControl, faceName, pointSize, bold, italic, underline);
}

int CppSetBoldFont(void *cppControl, const uint16_t *faceName, float *pointSize, int32_t bold, int32_t italic, int32_t underline)
{
    return set_font("SetBoldFont", cppControl, faceName, pointSize, bold, italic, underline);
}

int CppGetFont(void *cppControl, uint16_t *faceName, int32_t lengthFaceName, float *pointSize, int32_t *bold, int32_t *italic, int32_t *underline)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    utf16_put(faceName, lengthFaceName, c->face);
    *pointSize = c->point_size; *bold = c->bold; *italic = c->italic; *underline = c->underline;
    return 1;
}

/* ---- coordinates ---- */

int CppPointToScreen(void *cppControl, POINT32 *pointClient, POINT32 *pointScreen)
{
    struct control *c = control_of(cppControl);
    int x, y;
    if (!c) return 0;
    screen_origin(c, &x, &y);
    pointScreen->x = pointClient->x + x; pointScreen->y = pointClient->y + y;
    return 1;
}

int CppPointToClient(void *cppControl, POINT32 *pointScreen, POINT32 *pointClient)
{
    struct control *c = control_of(cppControl);
    int x, y;
    if (!c) return 0;
    screen_origin(c, &x, &y);
    pointClient->x = pointScreen->x - x; pointClient->y = pointScreen->y - y;
    return 1;
}

int CppRectangleToScreen(void *cppControl, RECT32 *rectClient, RECT32 *rectScreen)
{
    struct control *c = control_of(cppControl);
    int x, y;
    if (!c) return 0;
    screen_origin(c, &x, &y);
    rectScreen->left = rectClient->left + x; rectScreen->right = rectClient->right + x;
    rectScreen->top = rectClient->top + y; rectScreen->bottom = rectClient->bottom + y;
    return 1;
}

int CppRectangleToClient(void *cppControl, RECT32 *rectScreen, RECT32 *rectClient)
{
    struct control *c = control_of(cppControl);
    int x, y;
    if (!c) return 0;
    screen_origin(c, &x, &y);
    rectClient->left = rectScreen->left - x; rectClient->right = rectScreen->right - x;
    rectClient->top = rectScreen->top - y; rectClient->bottom = rectScreen->bottom - y;
    return 1;
}

/* The grid a click falls in: the spectrum lines (SetLines) across the width, or the rows and
 * columns of segments (SetSegmentRows/Columns, SetDimensions); otherwise the x position. */
static void grid_of(struct control *c, int *columns, int *rows)
{
    *columns = (int)recalled(c, "Lines", 0);
    *rows = 1;
    if (*columns <= 0) {
        *columns = (int)recalled(c, "SegmentColumns", 0);
        *rows = (int)recalled(c, "SegmentRows", 0);
    }
    if (*columns <= 0) {
        double v[2] = {0, 0};
        const char *s = NULL;
        recall(c, "Dimensions", 0, v, 2, &s);
        free((void *)s);
        *rows = (int)v[0]; *columns = (int)v[1];
    }
}

int CppClickToPosition(void *cppControl, int32_t x, int32_t y, int32_t *position)
{
    struct control *c = control_of(cppControl);
    int columns, rows;
    if (!c) return 0;
    grid_of(c, &columns, &rows);
    if (columns > 0 && rows > 0 && c->width > 0 && c->height > 0) {
        int col = x * columns / c->width, row = y * rows / c->height;
        if (col >= columns) col = columns - 1;
        if (row >= rows) row = rows - 1;
        *position = row * columns + col;
    } else {
        *position = x;
    }
    return 1;
}

int CppGetCoordinates(void *cppControl, int32_t position, int32_t *x, int32_t *y)
{
    struct control *c = control_of(cppControl);
    int columns, rows;
    if (!c) return 0;
    grid_of(c, &columns, &rows);
    if (columns > 0 && rows > 0) {
        *x = (position % columns) * c->width / columns + c->width / (2 * columns);
        *y = (position / columns) * c->height / rows + c->height / (2 * rows);
    } else {
        *x = position; *y = 0;
    }
    return 1;
}

int CppGetSegmentCount(void *cppControl, int16_t *segmentCount)
{
    struct control *c = control_of(cppControl);
    int columns, rows;
    if (!c) return 0;
    grid_of(c, &columns, &rows);
    *segmentCount = (int16_t)(columns > 0 && rows > 0 ? columns * rows : 0);
    return 1;
}

int CppGetSurfaceWidthInPixels(void *cppControl, int16_t *width)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *width = (int16_t)c->width;
    return 1;
}

int CppGetSurfaceHeightInPixels(void *cppControl, int16_t *height)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *height = (int16_t)c->height;
    return 1;
}

/* SetSelectionRectangle gives left, top, width and height. */
int CppGetSelectionRectangle(void *cppControl, int32_t *left, int32_t *top, int32_t *right, int32_t *bottom)
{
    struct control *c = control_of(cppControl);
    double v[4] = {0, 0, 0, 0};
    const char *s = NULL;
    if (!c) return 0;
    recall(c, "SelectionRectangle", 0, v, 4, &s);
    free((void *)s);
    *left = (int32_t)v[0]; *top = (int32_t)v[1];
    *right = (int32_t)(v[0] + v[2]); *bottom = (int32_t)(v[1] + v[3]);
    return 1;
}

/* The level last given by SetMaximumLevel, unadjusted. */
int CppGetMaximumLevels(void *cppControl, float *maximumLevel, float *maximumLevelAdjusted)
{
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    *maximumLevel = *maximumLevelAdjusted = (float)recalled(c, "MaximumLevel", 0);
    return 1;
}

/* No camera or picture frame exists here: the data getters have nothing to give. */
void *CppGetData(void *cppControl) { (void)cppControl; return NULL; }
void *CppGetHData(void *cppControl) { (void)cppControl; return NULL; }
void *CppGetThumbnailHData(void *cppControl) { (void)cppControl; return NULL; }

/* ---- the remaining entry points: each keeps the values it was given (setters) or answers from them (getters) ---- */

int CppSetFFTGraph(void* cppControl, int16_t* graph, uint8_t graphNumber)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FFTGraph", 0, "SetFFTGraph"};
    if (!c) return 0;
    arg_ptr(&k, "graph", graph);
    arg_num(&k, "graphNumber", (double)graphNumber);
    remember(c, &k);
    return 1;
}

int CppEnableDisableDrawingOfToleranceWindows(void* cppControl, int32_t enable)
{
    struct control *c = control_of(cppControl);
    struct call k = {"EnableDisableDrawingOfToleranceWindows", 0, "EnableDisableDrawingOfToleranceWindows"};
    if (!c) return 0;
    arg_num(&k, "enable", (double)enable);
    remember(c, &k);
    return 1;
}

int CppDrawToleranceWindow(void* cppControl, int16_t windowIndex, int32_t windowOn, int16_t windowStartX, int16_t windowStartY, int16_t windowEndX, int16_t windowEndY, const uint16_t* windowCaption)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawToleranceWindow", 0, "DrawToleranceWindow"};
    if (!c) return 0;
    arg_num(&k, "windowIndex", (double)windowIndex);
    arg_num(&k, "windowOn", (double)windowOn);
    arg_num(&k, "windowStartX", (double)windowStartX);
    arg_num(&k, "windowStartY", (double)windowStartY);
    arg_num(&k, "windowEndX", (double)windowEndX);
    arg_num(&k, "windowEndY", (double)windowEndY);
    arg_str(&k, "windowCaption", utf8_of(windowCaption));
    remember(c, &k);
    return 1;
}

int CppResetToleranceWindows(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ResetToleranceWindows", 0, "ResetToleranceWindows"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppDrawCursor(void* cppControl, int16_t isMainCursorOn, int16_t position)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawCursor", 0, "DrawCursor"};
    if (!c) return 0;
    arg_num(&k, "isMainCursorOn", (double)isMainCursorOn);
    arg_num(&k, "position", (double)position);
    remember(c, &k);
    return 1;
}

int CppDrawTones(void* cppControl, int16_t* tonePixelPosition, int32_t toneCount, int16_t isToneOn)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawTones", 0, "DrawTones"};
    if (!c) return 0;
    arg_ptr(&k, "tonePixelPosition", tonePixelPosition);
    arg_num(&k, "toneCount", (double)toneCount);
    arg_num(&k, "isToneOn", (double)isToneOn);
    remember(c, &k);
    return 1;
}

int CppSetNumberOfTones(void* cppControl, int16_t* toneResult)
{
    struct control *c = control_of(cppControl);
    struct call k = {"NumberOfTones", 0, "SetNumberOfTones"};
    if (!c) return 0;
    arg_ptr(&k, "toneResult", toneResult);
    remember(c, &k);
    return 1;
}

int CppDrawCriticalBand(void* cppControl, int16_t cbStart, int16_t cbEnd, int16_t cbLevel)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawCriticalBand", 0, "DrawCriticalBand"};
    if (!c) return 0;
    arg_num(&k, "cbStart", (double)cbStart);
    arg_num(&k, "cbEnd", (double)cbEnd);
    arg_num(&k, "cbLevel", (double)cbLevel);
    remember(c, &k);
    return 1;
}

int CppDrawMultipleCursors(void* cppControl, int16_t* position)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawMultipleCursors", 0, "DrawMultipleCursors"};
    if (!c) return 0;
    arg_ptr(&k, "position", position);
    remember(c, &k);
    return 1;
}

int CppSetActiveFFTCursor(void* cppControl, int16_t isMainCursorOn, int16_t active)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ActiveFFTCursor", 0, "SetActiveFFTCursor"};
    if (!c) return 0;
    arg_num(&k, "isMainCursorOn", (double)isMainCursorOn);
    arg_num(&k, "active", (double)active);
    remember(c, &k);
    return 1;
}

int CppResetFFTAuxCursor(void* cppControl, int16_t isAuxCursorOn)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ResetFFTAuxCursor", 0, "ResetFFTAuxCursor"};
    if (!c) return 0;
    arg_num(&k, "isAuxCursorOn", (double)isAuxCursorOn);
    remember(c, &k);
    return 1;
}

int CppAddNode(void* cppControl, const uint16_t* name)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddNode", 0, "AddNode"};
    if (!c) return 0;
    arg_str(&k, "name", utf8_of(name));
    remember(c, &k);
    return 1;
}

int CppAddText(void* cppControl, const uint16_t* text, int32_t isLink, int32_t bold)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddText", 0, "AddText"};
    if (!c) return 0;
    arg_str(&k, "text", utf8_of(text));
    arg_num(&k, "isLink", (double)isLink);
    arg_num(&k, "bold", (double)bold);
    remember(c, &k);
    return 1;
}

int CppAddSoundAnnotation(void* cppControl, int32_t x, int32_t id)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddSoundAnnotation", 0, "AddSoundAnnotation"};
    if (!c) return 0;
    arg_num(&k, "x", (double)x);
    arg_num(&k, "id", (double)id);
    remember(c, &k);
    return 1;
}

int CppAddTextAnnotation(void* cppControl, int32_t x, int32_t id)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddTextAnnotation", 0, "AddTextAnnotation"};
    if (!c) return 0;
    arg_num(&k, "x", (double)x);
    arg_num(&k, "id", (double)id);
    remember(c, &k);
    return 1;
}

int CppAddImageAnnotation(void* cppControl, int32_t x, int32_t id)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddImageAnnotation", 0, "AddImageAnnotation"};
    if (!c) return 0;
    arg_num(&k, "x", (double)x);
    arg_num(&k, "id", (double)id);
    remember(c, &k);
    return 1;
}

int CppSetSoundAnnotationImage(void* cppControl, const uint16_t* imageID)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SoundAnnotationImage", 0, "SetSoundAnnotationImage"};
    if (!c) return 0;
    arg_str(&k, "imageID", utf8_of(imageID));
    remember(c, &k);
    return 1;
}

int CppSetTextAnnotationImage(void* cppControl, const uint16_t* imageID)
{
    struct control *c = control_of(cppControl);
    struct call k = {"TextAnnotationImage", 0, "SetTextAnnotationImage"};
    if (!c) return 0;
    arg_str(&k, "imageID", utf8_of(imageID));
    remember(c, &k);
    return 1;
}

int CppSetImageAnnotationImage(void* cppControl, const uint16_t* imageID)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ImageAnnotationImage", 0, "SetImageAnnotationImage"};
    if (!c) return 0;
    arg_str(&k, "imageID", utf8_of(imageID));
    remember(c, &k);
    return 1;
}

int CppSetOverloadImage(void* cppControl, const uint16_t* imageID)
{
    struct control *c = control_of(cppControl);
    struct call k = {"OverloadImage", 0, "SetOverloadImage"};
    if (!c) return 0;
    arg_str(&k, "imageID", utf8_of(imageID));
    remember(c, &k);
    return 1;
}

int CppRemoveAnnotation(void* cppControl, int32_t id)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RemoveAnnotation", 0, "RemoveAnnotation"};
    if (!c) return 0;
    arg_num(&k, "id", (double)id);
    remember(c, &k);
    return 1;
}

int CppRemoveNode(void* cppControl, int32_t index)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RemoveNode", 0, "RemoveNode"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    remember(c, &k);
    return 1;
}

int CppAddFile(void* cppControl, const uint16_t* name, const uint16_t* image, const uint16_t* info, int32_t hasAnnotations)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddFile", 0, "AddFile"};
    if (!c) return 0;
    arg_str(&k, "name", utf8_of(name));
    arg_str(&k, "image", utf8_of(image));
    arg_str(&k, "info", utf8_of(info));
    arg_num(&k, "hasAnnotations", (double)hasAnnotations);
    remember(c, &k);
    return 1;
}

int CppSetFileName(void* cppControl, int32_t index, const uint16_t* name)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FileName", 0, "SetFileName"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_str(&k, "name", utf8_of(name));
    remember(c, &k);
    return 1;
}

int CppRemoveFile(void* cppControl, int32_t index)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RemoveFile", 0, "RemoveFile"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    remember(c, &k);
    return 1;
}

int CppRemoveAllFiles(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RemoveAllFiles", 0, "RemoveAllFiles"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppAddMeasurement(void* cppControl, const uint16_t* name, const uint16_t* localName, const uint16_t* value, const uint16_t* smiley, int32_t hasAnnotations, int32_t isDefined, int32_t excluded)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddMeasurement", 0, "AddMeasurement"};
    if (!c) return 0;
    arg_str(&k, "name", utf8_of(name));
    arg_str(&k, "localName", utf8_of(localName));
    arg_str(&k, "value", utf8_of(value));
    arg_str(&k, "smiley", utf8_of(smiley));
    arg_num(&k, "hasAnnotations", (double)hasAnnotations);
    arg_num(&k, "isDefined", (double)isDefined);
    arg_num(&k, "excluded", (double)excluded);
    remember(c, &k);
    return 1;
}

int CppAddCheckBox(void* cppControl, const uint16_t* name, const uint16_t* localName, const uint16_t* value, const uint16_t* smiley, int32_t hasAnnotations, int32_t isDefined, int32_t excluded)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddCheckBox", 0, "AddCheckBox"};
    if (!c) return 0;
    arg_str(&k, "name", utf8_of(name));
    arg_str(&k, "localName", utf8_of(localName));
    arg_str(&k, "value", utf8_of(value));
    arg_str(&k, "smiley", utf8_of(smiley));
    arg_num(&k, "hasAnnotations", (double)hasAnnotations);
    arg_num(&k, "isDefined", (double)isDefined);
    arg_num(&k, "excluded", (double)excluded);
    remember(c, &k);
    return 1;
}

int CppSetMeasurementLocalName(void* cppControl, int32_t index, const uint16_t* localName)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MeasurementLocalName", 0, "SetMeasurementLocalName"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_str(&k, "localName", utf8_of(localName));
    remember(c, &k);
    return 1;
}

int CppSetMeasurementName(void* cppControl, int32_t index, const uint16_t* name)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MeasurementName", 0, "SetMeasurementName"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_str(&k, "name", utf8_of(name));
    remember(c, &k);
    return 1;
}

int CppSetHeader(void* cppControl, const uint16_t* heading0, const uint16_t* heading1, const uint16_t* heading2, const uint16_t* heading3)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Header", 0, "SetHeader"};
    if (!c) return 0;
    arg_str(&k, "heading0", utf8_of(heading0));
    arg_str(&k, "heading1", utf8_of(heading1));
    arg_str(&k, "heading2", utf8_of(heading2));
    arg_str(&k, "heading3", utf8_of(heading3));
    remember(c, &k);
    return 1;
}

int CppSetMeasurementValue(void* cppControl, int32_t index, const uint16_t* value, const uint16_t* smiley)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MeasurementValue", 0, "SetMeasurementValue"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_str(&k, "value", utf8_of(value));
    arg_str(&k, "smiley", utf8_of(smiley));
    remember(c, &k);
    return 1;
}

int CppSetCurrentMeasurement(void* cppControl, int32_t index)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CurrentMeasurement", 0, "SetCurrentMeasurement"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    remember(c, &k);
    return 1;
}

int CppSetShowCurrentMeasurement(void* cppControl, int32_t show)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowCurrentMeasurement", 0, "SetShowCurrentMeasurement"};
    if (!c) return 0;
    arg_num(&k, "show", (double)show);
    remember(c, &k);
    return 1;
}

int CppSetMeasurementExcluded(void* cppControl, int32_t index, int32_t excluded)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MeasurementExcluded", 0, "SetMeasurementExcluded"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_num(&k, "excluded", (double)excluded);
    remember(c, &k);
    return 1;
}

int CppSetMeasurementAnnotations(void* cppControl, int32_t index, int32_t annotations)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MeasurementAnnotations", 0, "SetMeasurementAnnotations"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_num(&k, "annotations", (double)annotations);
    remember(c, &k);
    return 1;
}

int CppSetHasTotal(void* cppControl, int32_t hasTotalIn)
{
    struct control *c = control_of(cppControl);
    struct call k = {"HasTotal", 0, "SetHasTotal"};
    if (!c) return 0;
    arg_num(&k, "hasTotalIn", (double)hasTotalIn);
    remember(c, &k);
    return 1;
}

int CppRemoveMeasurement(void* cppControl, int32_t index)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RemoveMeasurement", 0, "RemoveMeasurement"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    remember(c, &k);
    return 1;
}

int CppRemoveAllMeasurements(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RemoveAllMeasurements", 0, "RemoveAllMeasurements"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppAddMeasurementMultiColumn(void* cppControl, const uint16_t* name, const uint16_t* localName, int32_t value, const uint16_t* smiley, int32_t hasAnnotations, int32_t isDefined, int32_t excluded, int32_t passive)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddMeasurementMultiColumn", 0, "AddMeasurementMultiColumn"};
    if (!c) return 0;
    arg_str(&k, "name", utf8_of(name));
    arg_str(&k, "localName", utf8_of(localName));
    arg_num(&k, "value", (double)value);
    arg_str(&k, "smiley", utf8_of(smiley));
    arg_num(&k, "hasAnnotations", (double)hasAnnotations);
    arg_num(&k, "isDefined", (double)isDefined);
    arg_num(&k, "excluded", (double)excluded);
    arg_num(&k, "passive", (double)passive);
    remember(c, &k);
    return 1;
}

int CppSetMeasurementSmileyMultiColumn(void* cppControl, int32_t yIndex, int32_t xIndex, const uint16_t* smiley)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MeasurementSmileyMultiColumn", 0, "SetMeasurementSmileyMultiColumn"};
    if (!c) return 0;
    arg_num(&k, "yIndex", (double)yIndex);
    arg_num(&k, "xIndex", (double)xIndex);
    arg_str(&k, "smiley", utf8_of(smiley));
    remember(c, &k);
    return 1;
}

int CppSetMeasurementExcludedMultiColumn(void* cppControl, int32_t yIndex, int32_t xIndex, int32_t excluded)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MeasurementExcludedMultiColumn", 0, "SetMeasurementExcludedMultiColumn"};
    if (!c) return 0;
    arg_num(&k, "yIndex", (double)yIndex);
    arg_num(&k, "xIndex", (double)xIndex);
    arg_num(&k, "excluded", (double)excluded);
    remember(c, &k);
    return 1;
}

int CppSetMeasurementAnnotationsMultiColumn(void* cppControl, int32_t yIndex, int32_t xIndex, int32_t annotations)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MeasurementAnnotationsMultiColumn", 0, "SetMeasurementAnnotationsMultiColumn"};
    if (!c) return 0;
    arg_num(&k, "yIndex", (double)yIndex);
    arg_num(&k, "xIndex", (double)xIndex);
    arg_num(&k, "annotations", (double)annotations);
    remember(c, &k);
    return 1;
}

int CppRemoveMeasurementsMultiColumn(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RemoveMeasurementsMultiColumn", 0, "RemoveMeasurementsMultiColumn"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppAddLeaf(void* cppControl, const uint16_t* leftString, const uint16_t* rightString, int32_t nodeIndex)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddLeaf", 0, "AddLeaf"};
    if (!c) return 0;
    arg_str(&k, "leftString", utf8_of(leftString));
    arg_str(&k, "rightString", utf8_of(rightString));
    arg_num(&k, "nodeIndex", (double)nodeIndex);
    remember(c, &k);
    return 1;
}

int CppAddLeafImage(void* cppControl, const uint16_t* leftString, const uint16_t* imageName, int32_t nodeIndex)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AddLeafImage", 0, "AddLeafImage"};
    if (!c) return 0;
    arg_str(&k, "leftString", utf8_of(leftString));
    arg_str(&k, "imageName", utf8_of(imageName));
    arg_num(&k, "nodeIndex", (double)nodeIndex);
    remember(c, &k);
    return 1;
}

int CppRemoveLeaf(void* cppControl, int32_t leafIndex, int32_t nodeIndex)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RemoveLeaf", 0, "RemoveLeaf"};
    if (!c) return 0;
    arg_num(&k, "leafIndex", (double)leafIndex);
    arg_num(&k, "nodeIndex", (double)nodeIndex);
    remember(c, &k);
    return 1;
}

int CppBringToFront(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BringToFront", 0, "BringToFront"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppClear(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Clear", 0, "Clear"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppGetBackColor(void* cppControl, int32_t* rgb)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "BackColor", 0, v, 1, &s);
    *rgb = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetForeColor(void* cppControl, int32_t* rgb)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "ForeColor", 0, v, 1, &s);
    *rgb = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetLine(void* cppControl, int32_t position, int32_t* line)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "Line", 1, (double)position, v, 1, &s);
    *line = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetTextAlignment(void* cppControl, int32_t* horizontal, int32_t* vertical)
{
    double v[2] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "TextAlignment", 0, v, 2, &s);
    *horizontal = (int32_t)v[0];
    *vertical = (int32_t)v[1];
    free((void *)s);
    return 1;
}

int CppGetValue(void* cppControl, int16_t* theValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "Value", 0, v, 1, &s);
    *theValue = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetValueDouble(void* cppControl, double* theValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "ValueDouble", 0, v, 1, &s);
    *theValue = (double)v[0];
    free((void *)s);
    return 1;
}

int CppGetMaxDeltaSumValue(void* cppControl, double* theMaxValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "MaxDeltaSumValue", 0, v, 1, &s);
    *theMaxValue = (double)v[0];
    free((void *)s);
    return 1;
}

int CppGetUpperLimitValue(void* cppControl, double* theUpperLimitValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "UpperLimitValue", 0, v, 1, &s);
    *theUpperLimitValue = (double)v[0];
    free((void *)s);
    return 1;
}

int CppGetLowerLimitValue(void* cppControl, double* theLowerLimitValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "LowerLimitValue", 0, v, 1, &s);
    *theLowerLimitValue = (double)v[0];
    free((void *)s);
    return 1;
}

int CppGetYMin(void* cppControl, int16_t* newValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "YMin", 0, v, 1, &s);
    *newValue = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetYMax(void* cppControl, int16_t* newValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "YMax", 0, v, 1, &s);
    *newValue = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetChannelValue(void* cppControl, int32_t channel, int16_t* theValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "ChannelValue", 1, (double)channel, v, 1, &s);
    *theValue = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppNewMarker(void* cppControl, int32_t x1, int32_t x2, int32_t y)
{
    struct control *c = control_of(cppControl);
    struct call k = {"NewMarker", 0, "NewMarker"};
    if (!c) return 0;
    arg_num(&k, "x1", (double)x1);
    arg_num(&k, "x2", (double)x2);
    arg_num(&k, "y", (double)y);
    remember(c, &k);
    return 1;
}

int CppIncreaseMarker(void* cppControl, int32_t x2)
{
    struct control *c = control_of(cppControl);
    struct call k = {"IncreaseMarker", 0, "IncreaseMarker"};
    if (!c) return 0;
    arg_num(&k, "x2", (double)x2);
    remember(c, &k);
    return 1;
}

int CppSetMark(void* cppControl, int32_t x)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Mark", 0, "SetMark"};
    if (!c) return 0;
    arg_num(&k, "x", (double)x);
    remember(c, &k);
    return 1;
}

int CppGetMainCursor(void* cppControl, int32_t* theValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "MainCursor", 0, v, 1, &s);
    *theValue = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetCursor(void* cppControl, int32_t* theValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "Cursor", 0, v, 1, &s);
    *theValue = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetFFTAuxCursor(void* cppControl, int32_t* theValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "FFTAuxCursor", 0, v, 1, &s);
    *theValue = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetPoints(void* cppControl, int32_t* theValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "Points", 0, v, 1, &s);
    *theValue = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetCursorAtLine(void* cppControl, int32_t* theValue)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "CursorAtLine", 0, v, 1, &s);
    *theValue = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetCursorAtLine(void* cppControl, int32_t theValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorAtLine", 0, "SetCursorAtLine"};
    if (!c) return 0;
    arg_num(&k, "theValue", (double)theValue);
    remember(c, &k);
    return 1;
}

int CppSetActiveCursor(void* cppControl, int32_t theValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ActiveCursor", 0, "SetActiveCursor"};
    if (!c) return 0;
    arg_num(&k, "theValue", (double)theValue);
    remember(c, &k);
    return 1;
}

int CppSetActiveLine(void* cppControl, int32_t theValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ActiveLine", 0, "SetActiveLine"};
    if (!c) return 0;
    arg_num(&k, "theValue", (double)theValue);
    remember(c, &k);
    return 1;
}

int CppSelectRange(void* cppControl, int32_t start, int32_t count, int32_t scroll)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SelectRange", 0, "SelectRange"};
    if (!c) return 0;
    arg_num(&k, "start", (double)start);
    arg_num(&k, "count", (double)count);
    arg_num(&k, "scroll", (double)scroll);
    remember(c, &k);
    return 1;
}

int CppSetActiveColumn(void* cppControl, int32_t theValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ActiveColumn", 0, "SetActiveColumn"};
    if (!c) return 0;
    arg_num(&k, "theValue", (double)theValue);
    remember(c, &k);
    return 1;
}

int CppSetLeftMargin(void* cppControl, int32_t theValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LeftMargin", 0, "SetLeftMargin"};
    if (!c) return 0;
    arg_num(&k, "theValue", (double)theValue);
    remember(c, &k);
    return 1;
}

int CppSetRightMargin(void* cppControl, int32_t theValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RightMargin", 0, "SetRightMargin"};
    if (!c) return 0;
    arg_num(&k, "theValue", (double)theValue);
    remember(c, &k);
    return 1;
}

int CppInvalidate(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Invalidate", 0, "Invalidate"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppInvalidateRectangle(void* cppControl, RECT32* rect)
{
    struct control *c = control_of(cppControl);
    struct call k = {"InvalidateRectangle", 0, "InvalidateRectangle"};
    if (!c) return 0;
    arg_ptr(&k, "rect", rect);
    remember(c, &k);
    return 1;
}

int CppPerformClick(void* cppControl, POINT32* p)
{
    struct control *c = control_of(cppControl);
    struct call k = {"PerformClick", 0, "PerformClick"};
    if (!c) return 0;
    arg_ptr(&k, "p", p);
    remember(c, &k);
    return 1;
}

int CppRefresh(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Refresh", 0, "Refresh"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSendToBack(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SendToBack", 0, "SendToBack"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetBackColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BackColor", 0, "SetBackColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetBorder(void* cppControl, int32_t border, int32_t width, int32_t rgb, int32_t rgb3D)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Border", 0, "SetBorder"};
    if (!c) return 0;
    arg_num(&k, "border", (double)border);
    arg_num(&k, "width", (double)width);
    arg_num(&k, "rgb", (double)rgb);
    arg_num(&k, "rgb3D", (double)rgb3D);
    remember(c, &k);
    return 1;
}

int CppSetFontHandle(void* cppControl, void* hFont)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FontHandle", 0, "SetFontHandle"};
    if (!c) return 0;
    arg_ptr(&k, "hFont", hFont);
    remember(c, &k);
    return 1;
}

int CppSetForeColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ForeColor", 0, "SetForeColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetCurrentForeColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CurrentForeColor", 0, "SetCurrentForeColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetCurrentBackColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CurrentBackColor", 0, "SetCurrentBackColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetGraphColor(void* cppControl, int32_t graph, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"GraphColor", 0, "SetGraphColor"};
    if (!c) return 0;
    arg_num(&k, "graph", (double)graph);
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetNoiseFloorColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"NoiseFloorColor", 0, "SetNoiseFloorColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppRedraw(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Redraw", 0, "Redraw"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetLeafText(void* cppControl, int32_t nodeIndex, int32_t leafIndex, const uint16_t* leftText, const uint16_t* rightText, int32_t boldFace)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LeafText", 0, "SetLeafText"};
    if (!c) return 0;
    arg_num(&k, "nodeIndex", (double)nodeIndex);
    arg_num(&k, "leafIndex", (double)leafIndex);
    arg_str(&k, "leftText", utf8_of(leftText));
    arg_str(&k, "rightText", utf8_of(rightText));
    arg_num(&k, "boldFace", (double)boldFace);
    remember(c, &k);
    return 1;
}

int CppSetLeafImage(void* cppControl, int32_t nodeIndex, int32_t leafIndex, const uint16_t* leftText, const uint16_t* image)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LeafImage", 0, "SetLeafImage"};
    if (!c) return 0;
    arg_num(&k, "nodeIndex", (double)nodeIndex);
    arg_num(&k, "leafIndex", (double)leafIndex);
    arg_str(&k, "leftText", utf8_of(leftText));
    arg_str(&k, "image", utf8_of(image));
    remember(c, &k);
    return 1;
}

int CppSetNodeText(void* cppControl, int32_t nodeIndex, const uint16_t* text, const uint16_t* rightText)
{
    struct control *c = control_of(cppControl);
    struct call k = {"NodeText", 0, "SetNodeText"};
    if (!c) return 0;
    arg_num(&k, "nodeIndex", (double)nodeIndex);
    arg_str(&k, "text", utf8_of(text));
    arg_str(&k, "rightText", utf8_of(rightText));
    remember(c, &k);
    return 1;
}

int CppSetLeafColor(void* cppControl, int32_t nodeIndex, int32_t leafIndex, int32_t color)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LeafColor", 0, "SetLeafColor"};
    if (!c) return 0;
    arg_num(&k, "nodeIndex", (double)nodeIndex);
    arg_num(&k, "leafIndex", (double)leafIndex);
    arg_num(&k, "color", (double)color);
    remember(c, &k);
    return 1;
}

int CppSetTextAlignment(void* cppControl, int32_t horizontal, int32_t vertical)
{
    struct control *c = control_of(cppControl);
    struct call k = {"TextAlignment", 0, "SetTextAlignment"};
    if (!c) return 0;
    arg_num(&k, "horizontal", (double)horizontal);
    arg_num(&k, "vertical", (double)vertical);
    remember(c, &k);
    return 1;
}

int CppSetImageAlignment(void* cppControl, int32_t horizontal, int32_t vertical)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ImageAlignment", 0, "SetImageAlignment"};
    if (!c) return 0;
    arg_num(&k, "horizontal", (double)horizontal);
    arg_num(&k, "vertical", (double)vertical);
    remember(c, &k);
    return 1;
}

int CppSetValue(void* cppControl, int16_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Value", 0, "SetValue"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetValueDouble(void* cppControl, double newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ValueDouble", 0, "SetValueDouble"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetMaxDeltaSumValue(void* cppControl, double newMaxValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MaxDeltaSumValue", 0, "SetMaxDeltaSumValue"};
    if (!c) return 0;
    arg_num(&k, "newMaxValue", (double)newMaxValue);
    remember(c, &k);
    return 1;
}

int CppSetUpperLimitValue(void* cppControl, double newUpperLimitValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"UpperLimitValue", 0, "SetUpperLimitValue"};
    if (!c) return 0;
    arg_num(&k, "newUpperLimitValue", (double)newUpperLimitValue);
    remember(c, &k);
    return 1;
}

int CppSetLowerLimitValue(void* cppControl, double newLowerLimitValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LowerLimitValue", 0, "SetLowerLimitValue"};
    if (!c) return 0;
    arg_num(&k, "newLowerLimitValue", (double)newLowerLimitValue);
    remember(c, &k);
    return 1;
}

int CppSetYMin(void* cppControl, int16_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"YMin", 0, "SetYMin"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetYMax(void* cppControl, int16_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"YMax", 0, "SetYMax"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetChannelValue(void* cppControl, int32_t channel, int16_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ChannelValue", 1, "SetChannelValue"};
    if (!c) return 0;
    arg_num(&k, "channel", (double)channel);
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetTotalNumOfBlocks(void* cppControl, int32_t numOfBlocks)
{
    struct control *c = control_of(cppControl);
    struct call k = {"TotalNumOfBlocks", 0, "SetTotalNumOfBlocks"};
    if (!c) return 0;
    arg_num(&k, "numOfBlocks", (double)numOfBlocks);
    remember(c, &k);
    return 1;
}

int CppSetBlockSpacing(void* cppControl, int16_t spacing)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BlockSpacing", 0, "SetBlockSpacing"};
    if (!c) return 0;
    arg_num(&k, "spacing", (double)spacing);
    remember(c, &k);
    return 1;
}

int CppSetTickSpacing(void* cppControl, int16_t tickSpacing)
{
    struct control *c = control_of(cppControl);
    struct call k = {"TickSpacing", 0, "SetTickSpacing"};
    if (!c) return 0;
    arg_num(&k, "tickSpacing", (double)tickSpacing);
    remember(c, &k);
    return 1;
}

int CppSetBarGraphRange(void* cppControl, int32_t range)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BarGraphRange", 0, "SetBarGraphRange"};
    if (!c) return 0;
    arg_num(&k, "range", (double)range);
    remember(c, &k);
    return 1;
}

int CppSetTickSpacingDouble(void* cppControl, double tickSpacing)
{
    struct control *c = control_of(cppControl);
    struct call k = {"TickSpacingDouble", 0, "SetTickSpacingDouble"};
    if (!c) return 0;
    arg_num(&k, "tickSpacing", (double)tickSpacing);
    remember(c, &k);
    return 1;
}

int CppSetBarGraphRangeDouble(void* cppControl, double range)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BarGraphRangeDouble", 0, "SetBarGraphRangeDouble"};
    if (!c) return 0;
    arg_num(&k, "range", (double)range);
    remember(c, &k);
    return 1;
}

int CppSetGraph(void* cppControl, int32_t* graph, int32_t* broadBands, int32_t graphNumber)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Graph", 0, "SetGraph"};
    if (!c) return 0;
    arg_ptr(&k, "graph", graph);
    arg_ptr(&k, "broadBands", broadBands);
    arg_num(&k, "graphNumber", (double)graphNumber);
    remember(c, &k);
    return 1;
}

int CppSetGraphSI(void* cppControl, int32_t* graph, int32_t* broadBands, int32_t* directionValues, int32_t* bbDirections, int32_t graphNumber)
{
    struct control *c = control_of(cppControl);
    struct call k = {"GraphSI", 0, "SetGraphSI"};
    if (!c) return 0;
    arg_ptr(&k, "graph", graph);
    arg_ptr(&k, "broadBands", broadBands);
    arg_ptr(&k, "directionValues", directionValues);
    arg_ptr(&k, "bbDirections", bbDirections);
    arg_num(&k, "graphNumber", (double)graphNumber);
    remember(c, &k);
    return 1;
}

int CppSetSerialMeasureIcons(void* cppControl, int16_t* hasSerialMeasureIcon, int32_t lines, const uint16_t* serialIcon)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SerialMeasureIcons", 0, "SetSerialMeasureIcons"};
    if (!c) return 0;
    arg_ptr(&k, "hasSerialMeasureIcon", hasSerialMeasureIcon);
    arg_num(&k, "lines", (double)lines);
    arg_str(&k, "serialIcon", utf8_of(serialIcon));
    remember(c, &k);
    return 1;
}

int CppSetStatus(void* cppControl, int32_t* status, int32_t number, int32_t graphNumber)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Status", 0, "SetStatus"};
    if (!c) return 0;
    arg_ptr(&k, "status", status);
    arg_num(&k, "number", (double)number);
    arg_num(&k, "graphNumber", (double)graphNumber);
    remember(c, &k);
    return 1;
}

int CppSetValues(void* cppControl, int32_t* xPositions, int32_t* yPositions, int32_t* overload, int32_t length)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Values", 0, "SetValues"};
    if (!c) return 0;
    arg_ptr(&k, "xPositions", xPositions);
    arg_ptr(&k, "yPositions", yPositions);
    arg_ptr(&k, "overload", overload);
    arg_num(&k, "length", (double)length);
    remember(c, &k);
    return 1;
}

int CppSetValues2(void* cppControl, int32_t nr, int32_t* xPositions, int32_t* yPositions, int32_t* overload, int32_t length)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Values2", 0, "SetValues2"};
    if (!c) return 0;
    arg_num(&k, "nr", (double)nr);
    arg_ptr(&k, "xPositions", xPositions);
    arg_ptr(&k, "yPositions", yPositions);
    arg_ptr(&k, "overload", overload);
    arg_num(&k, "length", (double)length);
    remember(c, &k);
    return 1;
}

int CppSetRegressionValues(void* cppControl, int32_t graphNo, const uint16_t* RTCorrelation, int16_t RTXStart, int16_t RTXStop, int16_t RTYStart, int16_t RTYStop, const uint16_t* RTCurvature)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RegressionValues", 0, "SetRegressionValues"};
    if (!c) return 0;
    arg_num(&k, "graphNo", (double)graphNo);
    arg_str(&k, "RTCorrelation", utf8_of(RTCorrelation));
    arg_num(&k, "RTXStart", (double)RTXStart);
    arg_num(&k, "RTXStop", (double)RTXStop);
    arg_num(&k, "RTYStart", (double)RTYStart);
    arg_num(&k, "RTYStop", (double)RTYStop);
    arg_str(&k, "RTCurvature", utf8_of(RTCurvature));
    remember(c, &k);
    return 1;
}

int CppResetRegressionValues(void* cppControl, int32_t graphNo, const uint16_t* RTCorrelation, const uint16_t* RTCurvature)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ResetRegressionValues", 0, "ResetRegressionValues"};
    if (!c) return 0;
    arg_num(&k, "graphNo", (double)graphNo);
    arg_str(&k, "RTCorrelation", utf8_of(RTCorrelation));
    arg_str(&k, "RTCurvature", utf8_of(RTCurvature));
    remember(c, &k);
    return 1;
}

int CppAppendValue(void* cppControl, int32_t xPosition, int32_t yPosition)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AppendValue", 0, "AppendValue"};
    if (!c) return 0;
    arg_num(&k, "xPosition", (double)xPosition);
    arg_num(&k, "yPosition", (double)yPosition);
    remember(c, &k);
    return 1;
}

int CppResetGraph(void* cppControl, int32_t graphNumber)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ResetGraph", 0, "ResetGraph"};
    if (!c) return 0;
    arg_num(&k, "graphNumber", (double)graphNumber);
    remember(c, &k);
    return 1;
}

int CppResetGraphs(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ResetGraphs", 0, "ResetGraphs"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetLines(void* cppControl, int32_t spectrumLines, int32_t lineSpacing, int32_t broadbandLines)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Lines", 0, "SetLines"};
    if (!c) return 0;
    arg_num(&k, "spectrumLines", (double)spectrumLines);
    arg_num(&k, "lineSpacing", (double)lineSpacing);
    arg_num(&k, "broadbandLines", (double)broadbandLines);
    remember(c, &k);
    return 1;
}

int CppSetDrawCurve(void* cppControl, int32_t enableCurve, int32_t* graph, int32_t* visibleValue, int32_t graphNumber)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawCurve", 0, "SetDrawCurve"};
    if (!c) return 0;
    arg_num(&k, "enableCurve", (double)enableCurve);
    arg_ptr(&k, "graph", graph);
    arg_ptr(&k, "visibleValue", visibleValue);
    arg_num(&k, "graphNumber", (double)graphNumber);
    remember(c, &k);
    return 1;
}

int CppSetDrawCurveNoise(void* cppControl, int32_t enableCurve, int32_t* graph, int32_t* upperLimitCurve, int32_t* lowerLimitCurve, int32_t* visibleValue, int32_t graphNumber)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawCurveNoise", 0, "SetDrawCurveNoise"};
    if (!c) return 0;
    arg_num(&k, "enableCurve", (double)enableCurve);
    arg_ptr(&k, "graph", graph);
    arg_ptr(&k, "upperLimitCurve", upperLimitCurve);
    arg_ptr(&k, "lowerLimitCurve", lowerLimitCurve);
    arg_ptr(&k, "visibleValue", visibleValue);
    arg_num(&k, "graphNumber", (double)graphNumber);
    remember(c, &k);
    return 1;
}

int CppResetNoiseCuve(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ResetNoiseCuve", 0, "ResetNoiseCuve"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetCursor(void* cppControl, int32_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Cursor", 0, "SetCursor"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetClickAt(void* cppControl, int32_t X, int32_t Y)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ClickAt", 0, "SetClickAt"};
    if (!c) return 0;
    arg_num(&k, "X", (double)X);
    arg_num(&k, "Y", (double)Y);
    remember(c, &k);
    return 1;
}

int CppSetEditMode(void* cppControl, int32_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"EditMode", 0, "SetEditMode"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetInvertAtClick(void* cppControl, int32_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"InvertAtClick", 0, "SetInvertAtClick"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetInvertColors(void* cppControl, int32_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"InvertColors", 0, "SetInvertColors"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetNodeColor(void* cppControl, int32_t color)
{
    struct control *c = control_of(cppControl);
    struct call k = {"NodeColor", 0, "SetNodeColor"};
    if (!c) return 0;
    arg_num(&k, "color", (double)color);
    remember(c, &k);
    return 1;
}

int CppSetCursorOn(void* cppControl, int32_t newValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorOn", 0, "SetCursorOn"};
    if (!c) return 0;
    arg_num(&k, "newValue", (double)newValue);
    remember(c, &k);
    return 1;
}

int CppSetVisibleArea(void* cppControl, int32_t startIndex, int32_t count)
{
    struct control *c = control_of(cppControl);
    struct call k = {"VisibleArea", 0, "SetVisibleArea"};
    if (!c) return 0;
    arg_num(&k, "startIndex", (double)startIndex);
    arg_num(&k, "count", (double)count);
    remember(c, &k);
    return 1;
}

int CppSetLinkColor(void* cppControl, int32_t color)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LinkColor", 0, "SetLinkColor"};
    if (!c) return 0;
    arg_num(&k, "color", (double)color);
    remember(c, &k);
    return 1;
}

int CppSetHandle(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Handle", 0, "SetHandle"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetExpanded(void* cppControl, int32_t index, int32_t expanded)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Expanded", 0, "SetExpanded"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_num(&k, "expanded", (double)expanded);
    remember(c, &k);
    return 1;
}

int CppSetXAxis(void* cppControl, const uint16_t* tickmarks, int32_t tickHeight, int32_t tickWidth, int32_t marginLeft, int32_t marginRight)
{
    struct control *c = control_of(cppControl);
    struct call k = {"XAxis", 0, "SetXAxis"};
    if (!c) return 0;
    arg_str(&k, "tickmarks", utf8_of(tickmarks));
    arg_num(&k, "tickHeight", (double)tickHeight);
    arg_num(&k, "tickWidth", (double)tickWidth);
    arg_num(&k, "marginLeft", (double)marginLeft);
    arg_num(&k, "marginRight", (double)marginRight);
    remember(c, &k);
    return 1;
}

int CppSetEndMarkPos(void* cppControl, int32_t endMarkPos)
{
    struct control *c = control_of(cppControl);
    struct call k = {"EndMarkPos", 0, "SetEndMarkPos"};
    if (!c) return 0;
    arg_num(&k, "endMarkPos", (double)endMarkPos);
    remember(c, &k);
    return 1;
}

int CppSetRange(void* cppControl, int16_t minValue, int16_t maxValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Range", 0, "SetRange"};
    if (!c) return 0;
    arg_num(&k, "minValue", (double)minValue);
    arg_num(&k, "maxValue", (double)maxValue);
    remember(c, &k);
    return 1;
}

int CppFFTSetLogScale(void* cppControl, int32_t isFFTXAxisLogScale, int16_t* logticksPixel)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FFTSetLogScale", 0, "FFTSetLogScale"};
    if (!c) return 0;
    arg_num(&k, "isFFTXAxisLogScale", (double)isFFTXAxisLogScale);
    arg_ptr(&k, "logticksPixel", logticksPixel);
    remember(c, &k);
    return 1;
}

int CppSetLogText(void* cppControl, const uint16_t* logText)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LogText", 0, "SetLogText"};
    if (!c) return 0;
    arg_str(&k, "logText", utf8_of(logText));
    remember(c, &k);
    return 1;
}

int CppFFTResetLogScale(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FFTResetLogScale", 0, "FFTResetLogScale"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppFFTSetUnit(void* cppControl, const uint16_t* unitPrefix, int32_t linearFlag)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FFTSetUnit", 0, "FFTSetUnit"};
    if (!c) return 0;
    arg_str(&k, "unitPrefix", utf8_of(unitPrefix));
    arg_num(&k, "linearFlag", (double)linearFlag);
    remember(c, &k);
    return 1;
}

int CppFFTSetRange(void* cppControl, int16_t noOfTicks, double minValue, double maxValue, double* tickMarkValue, double* realTickMarkValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FFTSetRange", 0, "FFTSetRange"};
    if (!c) return 0;
    arg_num(&k, "noOfTicks", (double)noOfTicks);
    arg_num(&k, "minValue", (double)minValue);
    arg_num(&k, "maxValue", (double)maxValue);
    arg_ptr(&k, "tickMarkValue", tickMarkValue);
    arg_ptr(&k, "realTickMarkValue", realTickMarkValue);
    remember(c, &k);
    return 1;
}

int CppDisplayNoiseRect(void* cppControl, int16_t noisePosition, int16_t minPosition)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DisplayNoiseRect", 0, "DisplayNoiseRect"};
    if (!c) return 0;
    arg_num(&k, "noisePosition", (double)noisePosition);
    arg_num(&k, "minPosition", (double)minPosition);
    remember(c, &k);
    return 1;
}

int CppSetImageID(void* cppControl, const uint16_t* ImageID)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ImageID", 0, "SetImageID"};
    if (!c) return 0;
    arg_str(&k, "ImageID", utf8_of(ImageID));
    remember(c, &k);
    return 1;
}

int CppSetSmileyImageID(void* cppControl, int32_t smileyCat, const uint16_t* ImageID)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SmileyImageID", 0, "SetSmileyImageID"};
    if (!c) return 0;
    arg_num(&k, "smileyCat", (double)smileyCat);
    arg_str(&k, "ImageID", utf8_of(ImageID));
    remember(c, &k);
    return 1;
}

int CppSetImageSuffix(void* cppControl, const uint16_t* suffix)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ImageSuffix", 0, "SetImageSuffix"};
    if (!c) return 0;
    arg_str(&k, "suffix", utf8_of(suffix));
    remember(c, &k);
    return 1;
}

int CppSetImageVariant(void* cppControl, const uint16_t* variant)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ImageVariant", 0, "SetImageVariant"};
    if (!c) return 0;
    arg_str(&k, "variant", utf8_of(variant));
    remember(c, &k);
    return 1;
}

int CppGetYAxisMargin(void* cppControl, int32_t* margin)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "YAxisMargin", 0, v, 1, &s);
    *margin = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetYAxisTickSpacing(void* cppControl, int16_t* spacing)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "YAxisTickSpacing", 0, v, 1, &s);
    *spacing = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetFFTAxisTickSpacing(void* cppControl, float* spacing)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "FFTAxisTickSpacing", 0, v, 1, &s);
    *spacing = (float)v[0];
    free((void *)s);
    return 1;
}

int CppSetFFTAxisSeparator(void* cppControl, const char* separator)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FFTAxisSeparator", 0, "SetFFTAxisSeparator"};
    if (!c) return 0;
    arg_str(&k, "separator", separator ? strdup(separator) : NULL);
    remember(c, &k);
    return 1;
}

int CppSetDecimalSeparator(void* cppControl, const char* separator)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DecimalSeparator", 0, "SetDecimalSeparator"};
    if (!c) return 0;
    arg_str(&k, "separator", separator ? strdup(separator) : NULL);
    remember(c, &k);
    return 1;
}

int CppUpdate(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Update", 0, "Update"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppShowDialog(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowDialog", 0, "ShowDialog"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppClose(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Close", 0, "Close"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppDraw(void* cppControl, int16_t* data)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Draw", 0, "Draw"};
    if (!c) return 0;
    arg_ptr(&k, "data", data);
    remember(c, &k);
    return 1;
}

int CppShowCursor(void* cppControl, int32_t theValue)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowCursor", 0, "ShowCursor"};
    if (!c) return 0;
    arg_num(&k, "theValue", (double)theValue);
    remember(c, &k);
    return 1;
}

int CppReset(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Reset", 0, "Reset"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppDefineColumns(void* cppControl, int32_t tableType, int32_t noOfColumns, int32_t colHeight, int32_t wrap)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DefineColumns", 0, "DefineColumns"};
    if (!c) return 0;
    arg_num(&k, "tableType", (double)tableType);
    arg_num(&k, "noOfColumns", (double)noOfColumns);
    arg_num(&k, "colHeight", (double)colHeight);
    arg_num(&k, "wrap", (double)wrap);
    remember(c, &k);
    return 1;
}

int CppSetColumnText(void* cppControl, int32_t colNumber, const uint16_t* colText)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ColumnText", 0, "SetColumnText"};
    if (!c) return 0;
    arg_num(&k, "colNumber", (double)colNumber);
    arg_str(&k, "colText", utf8_of(colText));
    remember(c, &k);
    return 1;
}

int CppDisplayStylusDragLine(void* cppControl, int16_t x1, int16_t y1, int16_t x2, int16_t y, int16_t firstDraw)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DisplayStylusDragLine", 0, "DisplayStylusDragLine"};
    if (!c) return 0;
    arg_num(&k, "x1", (double)x1);
    arg_num(&k, "y1", (double)y1);
    arg_num(&k, "x2", (double)x2);
    arg_num(&k, "y", (double)y);
    arg_num(&k, "firstDraw", (double)firstDraw);
    remember(c, &k);
    return 1;
}

int CppClearStylusDragLine(void* cppControl, int16_t x1, int16_t y1, int16_t x2, int16_t y)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ClearStylusDragLine", 0, "ClearStylusDragLine"};
    if (!c) return 0;
    arg_num(&k, "x1", (double)x1);
    arg_num(&k, "y1", (double)y1);
    arg_num(&k, "x2", (double)x2);
    arg_num(&k, "y", (double)y);
    remember(c, &k);
    return 1;
}

int CppCalculateWidth(void* cppControl, float displayResolution)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CalculateWidth", 0, "CalculateWidth"};
    if (!c) return 0;
    arg_num(&k, "displayResolution", (double)displayResolution);
    remember(c, &k);
    return 1;
}

int CppCreateDIB(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CreateDIB", 0, "CreateDIB"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppDeleteDIB(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DeleteDIB", 0, "DeleteDIB"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSaveFrame(void* cppControl, const uint16_t* filename)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SaveFrame", 0, "SaveFrame"};
    if (!c) return 0;
    arg_str(&k, "filename", utf8_of(filename));
    remember(c, &k);
    return 1;
}

int CppSetHandleStill(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"HandleStill", 0, "SetHandleStill"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppEnableDisplay(void* cppControl, int32_t bEnableDisplay)
{
    struct control *c = control_of(cppControl);
    struct call k = {"EnableDisplay", 0, "EnableDisplay"};
    if (!c) return 0;
    arg_num(&k, "bEnableDisplay", (double)bEnableDisplay);
    remember(c, &k);
    return 1;
}

int CppDoPaint(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DoPaint", 0, "DoPaint"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppShowImage(void* cppControl, void* hbitmap, int32_t width, int32_t height)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowImage", 0, "ShowImage"};
    if (!c) return 0;
    arg_ptr(&k, "hbitmap", hbitmap);
    arg_num(&k, "width", (double)width);
    arg_num(&k, "height", (double)height);
    remember(c, &k);
    return 1;
}

int CppInvalidateBitmap(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"InvalidateBitmap", 0, "InvalidateBitmap"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetDimensions(void* cppControl, int32_t rows, int32_t columns, float height, float width)
{
    struct control *c = control_of(cppControl);
    struct call k = {"Dimensions", 0, "SetDimensions"};
    if (!c) return 0;
    arg_num(&k, "rows", (double)rows);
    arg_num(&k, "columns", (double)columns);
    arg_num(&k, "height", (double)height);
    arg_num(&k, "width", (double)width);
    remember(c, &k);
    return 1;
}

int CppGetExcluded(void* cppControl, int32_t position, int32_t* exclude)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "Excluded", 1, (double)position, v, 1, &s);
    *exclude = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetSurfaceWidth(void* cppControl, float width)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SurfaceWidth", 0, "SetSurfaceWidth"};
    if (!c) return 0;
    arg_num(&k, "width", (double)width);
    remember(c, &k);
    return 1;
}

int CppGetSurfaceWidth(void* cppControl, float* width)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SurfaceWidth", 0, v, 1, &s);
    *width = (float)v[0];
    free((void *)s);
    return 1;
}

int CppSetSurfaceHeight(void* cppControl, float height)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SurfaceHeight", 0, "SetSurfaceHeight"};
    if (!c) return 0;
    arg_num(&k, "height", (double)height);
    remember(c, &k);
    return 1;
}

int CppGetSurfaceHeight(void* cppControl, float* height)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SurfaceHeight", 0, v, 1, &s);
    *height = (float)v[0];
    free((void *)s);
    return 1;
}

int CppSetSegmentRows(void* cppControl, int16_t rows)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentRows", 0, "SetSegmentRows"};
    if (!c) return 0;
    arg_num(&k, "rows", (double)rows);
    remember(c, &k);
    return 1;
}

int CppGetSegmentRows(void* cppControl, int16_t* rows)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SegmentRows", 0, v, 1, &s);
    *rows = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetSegmentColumns(void* cppControl, int16_t columns)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentColumns", 0, "SetSegmentColumns"};
    if (!c) return 0;
    arg_num(&k, "columns", (double)columns);
    remember(c, &k);
    return 1;
}

int CppGetSegmentColumns(void* cppControl, int16_t* columns)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SegmentColumns", 0, v, 1, &s);
    *columns = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetSegmentValue(void* cppControl, int16_t row, int16_t column, float value)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentValue", 2, "SetSegmentValue"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "value", (double)value);
    remember(c, &k);
    return 1;
}

int CppSetSegmentValid(void* cppControl, int16_t row, int16_t column, int16_t valid)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentValid", 0, "SetSegmentValid"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "valid", (double)valid);
    remember(c, &k);
    return 1;
}

int CppSetSegmentText(void* cppControl, int16_t row, int16_t column, const uint16_t* text)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentText", 2, "SetSegmentText"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_str(&k, "text", utf8_of(text));
    remember(c, &k);
    return 1;
}

int CppGetSegmentValue(void* cppControl, int16_t row, int16_t column, float* value)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SegmentValue", 2, (double)row, (double)column, v, 1, &s);
    *value = (float)v[0];
    free((void *)s);
    return 1;
}

int CppGetSegmentText(void* cppControl, int16_t row, int16_t column, uint16_t** text)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SegmentText", 2, (double)row, (double)column, v, 1, &s);
    *text = s ? utf16_dup(s) : NULL;
    free((void *)s);
    return 1;
}

int CppSetSegmentBackColor(void* cppControl, int16_t row, int16_t column, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentBackColor", 2, "SetSegmentBackColor"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetSegmentForeColor(void* cppControl, int16_t row, int16_t column, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentForeColor", 2, "SetSegmentForeColor"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppGetSegmentBackColor(void* cppControl, int16_t row, int16_t column, int32_t* rgb)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SegmentBackColor", 2, (double)row, (double)column, v, 1, &s);
    *rgb = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppGetSegmentForeColor(void* cppControl, int16_t row, int16_t column, int32_t* rgb)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SegmentForeColor", 2, (double)row, (double)column, v, 1, &s);
    *rgb = (int32_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetLabelCount(void* cppControl, int16_t labelCount)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LabelCount", 0, "SetLabelCount"};
    if (!c) return 0;
    arg_num(&k, "labelCount", (double)labelCount);
    remember(c, &k);
    return 1;
}

int CppGetLabelCount(void* cppControl, int16_t* labelCount)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "LabelCount", 0, v, 1, &s);
    *labelCount = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetLabelText(void* cppControl, int16_t index, const uint16_t* text)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LabelText", 1, "SetLabelText"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_str(&k, "text", utf8_of(text));
    remember(c, &k);
    return 1;
}

int CppGetLabelText(void* cppControl, int16_t index, uint16_t** text)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "LabelText", 1, (double)index, v, 1, &s);
    *text = s ? utf16_dup(s) : NULL;
    free((void *)s);
    return 1;
}

int CppSetLabelDirection(void* cppControl, int16_t direction)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LabelDirection", 0, "SetLabelDirection"};
    if (!c) return 0;
    arg_num(&k, "direction", (double)direction);
    remember(c, &k);
    return 1;
}

int CppGetLabelDirection(void* cppControl, int16_t* direction)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "LabelDirection", 0, v, 1, &s);
    *direction = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetLabelStyle(void* cppControl, int16_t style)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LabelStyle", 0, "SetLabelStyle"};
    if (!c) return 0;
    arg_num(&k, "style", (double)style);
    remember(c, &k);
    return 1;
}

int CppGetLabelStyle(void* cppControl, int16_t* style)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "LabelStyle", 0, v, 1, &s);
    *style = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetMultiLabelWidthInPixels(void* cppControl, int16_t width)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MultiLabelWidthInPixels", 0, "SetMultiLabelWidthInPixels"};
    if (!c) return 0;
    arg_num(&k, "width", (double)width);
    remember(c, &k);
    return 1;
}

int CppSetMultiLabelHeightInPixels(void* cppControl, int16_t height)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MultiLabelHeightInPixels", 0, "SetMultiLabelHeightInPixels"};
    if (!c) return 0;
    arg_num(&k, "height", (double)height);
    remember(c, &k);
    return 1;
}

int CppSetSurfaceBitmap(void* cppControl, int32_t bitmap)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SurfaceBitmap", 0, "SetSurfaceBitmap"};
    if (!c) return 0;
    arg_num(&k, "bitmap", (double)bitmap);
    remember(c, &k);
    return 1;
}

int CppSetSegmentExcluded(void* cppControl, int16_t row, int16_t column, int16_t excluded)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentExcluded", 2, "SetSegmentExcluded"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "excluded", (double)excluded);
    remember(c, &k);
    return 1;
}

int CppGetSegmentExcluded(void* cppControl, int16_t row, int16_t column, int16_t* excluded)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SegmentExcluded", 2, (double)row, (double)column, v, 1, &s);
    *excluded = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetSegmentActive(void* cppControl, int16_t row, int16_t column)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentActive", 0, "SetSegmentActive"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    remember(c, &k);
    return 1;
}

int CppGetActiveSegment(void* cppControl, int16_t* row, int16_t* column)
{
    double v[2] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "ActiveSegment", 0, v, 2, &s);
    *row = (int16_t)v[0];
    *column = (int16_t)v[1];
    free((void *)s);
    return 1;
}

int CppSetLabelActive(void* cppControl, int16_t index)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LabelActive", 0, "SetLabelActive"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    remember(c, &k);
    return 1;
}

int CppGetBackImage(void* cppControl, int16_t* image)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "BackImage", 0, v, 1, &s);
    *image = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetBackImage(void* cppControl, int16_t image)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BackImage", 0, "SetBackImage"};
    if (!c) return 0;
    arg_num(&k, "image", (double)image);
    remember(c, &k);
    return 1;
}

int CppSetSelectionRectangle(void* cppControl, int32_t left, int32_t top, int32_t width, int32_t height, int32_t color)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SelectionRectangle", 0, "SetSelectionRectangle"};
    if (!c) return 0;
    arg_num(&k, "left", (double)left);
    arg_num(&k, "top", (double)top);
    arg_num(&k, "width", (double)width);
    arg_num(&k, "height", (double)height);
    arg_num(&k, "color", (double)color);
    remember(c, &k);
    return 1;
}

int CppSetSurfaceSize(void* cppControl, float width, float height)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SurfaceSize", 0, "SetSurfaceSize"};
    if (!c) return 0;
    arg_num(&k, "width", (double)width);
    arg_num(&k, "height", (double)height);
    remember(c, &k);
    return 1;
}

int CppGetSurfaceSize(void* cppControl, float* width, float* height)
{
    double v[2] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "SurfaceSize", 0, v, 2, &s);
    *width = (float)v[0];
    *height = (float)v[1];
    free((void *)s);
    return 1;
}

int CppSetActiveBackColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ActiveBackColor", 0, "SetActiveBackColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetActiveTextColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ActiveTextColor", 0, "SetActiveTextColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetSegmentSmiley(void* cppControl, int16_t row, int16_t column, int16_t smiley)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentSmiley", 0, "SetSegmentSmiley"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "smiley", (double)smiley);
    remember(c, &k);
    return 1;
}

int CppSetActiveSegmentColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ActiveSegmentColor", 0, "SetActiveSegmentColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetSegmentAppearence(void* cppControl, int16_t row, int16_t column, int16_t appearence)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentAppearence", 0, "SetSegmentAppearence"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "appearence", (double)appearence);
    remember(c, &k);
    return 1;
}

int CppSetCursorColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorColor", 0, "SetCursorColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetGridColor(void* cppControl, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"GridColor", 0, "SetGridColor"};
    if (!c) return 0;
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetCursorInfo(void* cppControl, int32_t rgbFrame, int32_t rgbFill, int16_t appearence)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorInfo", 0, "SetCursorInfo"};
    if (!c) return 0;
    arg_num(&k, "rgbFrame", (double)rgbFrame);
    arg_num(&k, "rgbFill", (double)rgbFill);
    arg_num(&k, "appearence", (double)appearence);
    remember(c, &k);
    return 1;
}

int CppSetCursorActive(void* cppControl, int16_t active)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorActive", 0, "SetCursorActive"};
    if (!c) return 0;
    arg_num(&k, "active", (double)active);
    remember(c, &k);
    return 1;
}

int CppSetCursorFrameWidth(void* cppControl, int16_t width)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorFrameWidth", 0, "SetCursorFrameWidth"};
    if (!c) return 0;
    arg_num(&k, "width", (double)width);
    remember(c, &k);
    return 1;
}

int CppSetCursorFrameColor(void* cppControl, int32_t rgbFrame)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorFrameColor", 0, "SetCursorFrameColor"};
    if (!c) return 0;
    arg_num(&k, "rgbFrame", (double)rgbFrame);
    remember(c, &k);
    return 1;
}

int CppSetCursorFillColor(void* cppControl, int32_t rgbFill)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorFillColor", 0, "SetCursorFillColor"};
    if (!c) return 0;
    arg_num(&k, "rgbFill", (double)rgbFill);
    remember(c, &k);
    return 1;
}

int CppSetCursorAppearence(void* cppControl, int16_t appearence)
{
    struct control *c = control_of(cppControl);
    struct call k = {"CursorAppearence", 0, "SetCursorAppearence"};
    if (!c) return 0;
    arg_num(&k, "appearence", (double)appearence);
    remember(c, &k);
    return 1;
}

int CppSetShowSegments(void* cppControl, int16_t show)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowSegments", 0, "SetShowSegments"};
    if (!c) return 0;
    arg_num(&k, "show", (double)show);
    remember(c, &k);
    return 1;
}

int CppSetShowLabels(void* cppControl, int16_t show)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowLabels", 0, "SetShowLabels"};
    if (!c) return 0;
    arg_num(&k, "show", (double)show);
    remember(c, &k);
    return 1;
}

int CppSetShowSmileys(void* cppControl, int16_t show)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowSmileys", 0, "SetShowSmileys"};
    if (!c) return 0;
    arg_num(&k, "show", (double)show);
    remember(c, &k);
    return 1;
}

int CppSetShowCursor(void* cppControl, int16_t show)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowCursor", 0, "SetShowCursor"};
    if (!c) return 0;
    arg_num(&k, "show", (double)show);
    remember(c, &k);
    return 1;
}

int CppSetShowNothing(void* cppControl, int16_t show)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowNothing", 0, "SetShowNothing"};
    if (!c) return 0;
    arg_num(&k, "show", (double)show);
    remember(c, &k);
    return 1;
}

int CppGetShowCursor(void* cppControl, int16_t* show)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "ShowCursor", 0, v, 1, &s);
    *show = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetShowGrid(void* cppControl, int16_t show)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowGrid", 0, "SetShowGrid"};
    if (!c) return 0;
    arg_num(&k, "show", (double)show);
    remember(c, &k);
    return 1;
}

int CppGetShowGrid(void* cppControl, int16_t* show)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "ShowGrid", 0, v, 1, &s);
    *show = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetBlendMode(void* cppControl, int16_t blendMode)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BlendMode", 0, "SetBlendMode"};
    if (!c) return 0;
    arg_num(&k, "blendMode", (double)blendMode);
    remember(c, &k);
    return 1;
}

int CppGetBlendMode(void* cppControl, int16_t* blendMode)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "BlendMode", 0, v, 1, &s);
    *blendMode = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetSurfaceState(void* cppControl, int32_t state)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SurfaceState", 0, "SetSurfaceState"};
    if (!c) return 0;
    arg_num(&k, "state", (double)state);
    remember(c, &k);
    return 1;
}

int CppSetValueSI(void* cppControl, int16_t value, int32_t direction)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ValueSI", 0, "SetValueSI"};
    if (!c) return 0;
    arg_num(&k, "value", (double)value);
    arg_num(&k, "direction", (double)direction);
    remember(c, &k);
    return 1;
}

int CppSetActiveFrame(void* cppControl, int32_t active)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ActiveFrame", 0, "SetActiveFrame"};
    if (!c) return 0;
    arg_num(&k, "active", (double)active);
    remember(c, &k);
    return 1;
}

int CppSetNumberOfDecimals(void* cppControl, int16_t numberOfDecimals)
{
    struct control *c = control_of(cppControl);
    struct call k = {"NumberOfDecimals", 0, "SetNumberOfDecimals"};
    if (!c) return 0;
    arg_num(&k, "numberOfDecimals", (double)numberOfDecimals);
    remember(c, &k);
    return 1;
}

int CppGetNumberOfDecimals(void* cppControl, int16_t* numberOfDecimals)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "NumberOfDecimals", 0, v, 1, &s);
    *numberOfDecimals = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetImageSchemeDay(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ImageSchemeDay", 0, "SetImageSchemeDay"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetImageSchemeNight(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ImageSchemeNight", 0, "SetImageSchemeNight"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetDrawLabels(void* cppControl, int16_t draw)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawLabels", 0, "SetDrawLabels"};
    if (!c) return 0;
    arg_num(&k, "draw", (double)draw);
    remember(c, &k);
    return 1;
}

int CppSetDrawEnable(void* cppControl, int16_t draw)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DrawEnable", 0, "SetDrawEnable"};
    if (!c) return 0;
    arg_num(&k, "draw", (double)draw);
    remember(c, &k);
    return 1;
}

int CppSetSegmentValueAndDirection(void* cppControl, int16_t row, int16_t column, float value, int16_t fieldDirection)
{
    struct control *c = control_of(cppControl);
    struct call k = {"SegmentValueAndDirection", 0, "SetSegmentValueAndDirection"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "value", (double)value);
    arg_num(&k, "fieldDirection", (double)fieldDirection);
    remember(c, &k);
    return 1;
}

int CppSetFieldType(void* cppControl, int16_t fieldType)
{
    struct control *c = control_of(cppControl);
    struct call k = {"FieldType", 0, "SetFieldType"};
    if (!c) return 0;
    arg_num(&k, "fieldType", (double)fieldType);
    remember(c, &k);
    return 1;
}

int CppSetLocalizedRowAndColumnLabels(void* cppControl, const char* row, const char* column)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LocalizedRowAndColumnLabels", 0, "SetLocalizedRowAndColumnLabels"};
    if (!c) return 0;
    arg_str(&k, "row", row ? strdup(row) : NULL);
    arg_str(&k, "column", column ? strdup(column) : NULL);
    remember(c, &k);
    return 1;
}

int CppSetRenderMode(void* cppControl, int16_t renderMode)
{
    struct control *c = control_of(cppControl);
    struct call k = {"RenderMode", 0, "SetRenderMode"};
    if (!c) return 0;
    arg_num(&k, "renderMode", (double)renderMode);
    remember(c, &k);
    return 1;
}

int CppGetRenderMode(void* cppControl, int16_t* renderMode)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "RenderMode", 0, v, 1, &s);
    *renderMode = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetMaximumLevel(void* cppControl, float maximumLevel)
{
    struct control *c = control_of(cppControl);
    struct call k = {"MaximumLevel", 0, "SetMaximumLevel"};
    if (!c) return 0;
    arg_num(&k, "maximumLevel", (double)maximumLevel);
    remember(c, &k);
    return 1;
}

int CppUpdateNodeValues(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"UpdateNodeValues", 0, "UpdateNodeValues"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppUpdateLevelCurves(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"UpdateLevelCurves", 0, "UpdateLevelCurves"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetDynamicRange(void* cppControl, int16_t dynamicRange)
{
    struct control *c = control_of(cppControl);
    struct call k = {"DynamicRange", 0, "SetDynamicRange"};
    if (!c) return 0;
    arg_num(&k, "dynamicRange", (double)dynamicRange);
    remember(c, &k);
    return 1;
}

int CppGetDynamicRange(void* cppControl, int16_t* dynamicRange)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "DynamicRange", 0, v, 1, &s);
    *dynamicRange = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetLevelStep(void* cppControl, int16_t levelStep)
{
    struct control *c = control_of(cppControl);
    struct call k = {"LevelStep", 0, "SetLevelStep"};
    if (!c) return 0;
    arg_num(&k, "levelStep", (double)levelStep);
    remember(c, &k);
    return 1;
}

int CppGetLevelStep(void* cppControl, int16_t* levelStep)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "LevelStep", 0, v, 1, &s);
    *levelStep = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetNumberOfColors(void* cppControl, int32_t count)
{
    struct control *c = control_of(cppControl);
    struct call k = {"NumberOfColors", 0, "SetNumberOfColors"};
    if (!c) return 0;
    arg_num(&k, "count", (double)count);
    remember(c, &k);
    return 1;
}

int CppSetPositiveColor(void* cppControl, int32_t index, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"PositiveColor", 0, "SetPositiveColor"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppSetNegativeColor(void* cppControl, int32_t index, int32_t rgb)
{
    struct control *c = control_of(cppControl);
    struct call k = {"NegativeColor", 0, "SetNegativeColor"};
    if (!c) return 0;
    arg_num(&k, "index", (double)index);
    arg_num(&k, "rgb", (double)rgb);
    remember(c, &k);
    return 1;
}

int CppGetAutoScale(void* cppControl, int16_t* autoScale)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "AutoScale", 0, v, 1, &s);
    *autoScale = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppSetAutoScale(void* cppControl, int16_t autoScale)
{
    struct control *c = control_of(cppControl);
    struct call k = {"AutoScale", 0, "SetAutoScale"};
    if (!c) return 0;
    arg_num(&k, "autoScale", (double)autoScale);
    remember(c, &k);
    return 1;
}

int CppSetContourTransparency(void* cppControl, int16_t transparency)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ContourTransparency", 0, "SetContourTransparency"};
    if (!c) return 0;
    arg_num(&k, "transparency", (double)transparency);
    remember(c, &k);
    return 1;
}

int CppSetShowMaxima(void* cppControl, int16_t draw)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ShowMaxima", 0, "SetShowMaxima"};
    if (!c) return 0;
    arg_num(&k, "draw", (double)draw);
    remember(c, &k);
    return 1;
}

int CppSetBoxDimensions(void* cppControl, float width, float height, float length)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxDimensions", 0, "SetBoxDimensions"};
    if (!c) return 0;
    arg_num(&k, "width", (double)width);
    arg_num(&k, "height", (double)height);
    arg_num(&k, "length", (double)length);
    remember(c, &k);
    return 1;
}

int CppSetTotalSurfaceMode(void* cppControl, int16_t totalSurfaceMode)
{
    struct control *c = control_of(cppControl);
    struct call k = {"TotalSurfaceMode", 0, "SetTotalSurfaceMode"};
    if (!c) return 0;
    arg_num(&k, "totalSurfaceMode", (double)totalSurfaceMode);
    remember(c, &k);
    return 1;
}

int CppSetBoxSurfaceText(void* cppControl, int32_t surface, const uint16_t* text)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxSurfaceText", 0, "SetBoxSurfaceText"};
    if (!c) return 0;
    arg_num(&k, "surface", (double)surface);
    arg_str(&k, "text", utf8_of(text));
    remember(c, &k);
    return 1;
}

int CppSetBoxSurfaceValue(void* cppControl, int32_t surface, float value)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxSurfaceValue", 0, "SetBoxSurfaceValue"};
    if (!c) return 0;
    arg_num(&k, "surface", (double)surface);
    arg_num(&k, "value", (double)value);
    remember(c, &k);
    return 1;
}

int CppSetBoxSurfaceValueAndDirection(void* cppControl, int32_t surface, float value, int16_t direction)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxSurfaceValueAndDirection", 0, "SetBoxSurfaceValueAndDirection"};
    if (!c) return 0;
    arg_num(&k, "surface", (double)surface);
    arg_num(&k, "value", (double)value);
    arg_num(&k, "direction", (double)direction);
    remember(c, &k);
    return 1;
}

int CppSetBoxSurfaceAppearence(void* cppControl, int16_t surface, int16_t appearence)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxSurfaceAppearence", 0, "SetBoxSurfaceAppearence"};
    if (!c) return 0;
    arg_num(&k, "surface", (double)surface);
    arg_num(&k, "appearence", (double)appearence);
    remember(c, &k);
    return 1;
}

int CppSetBoxSurfaceSmiley(void* cppControl, int16_t surface, int16_t smiley)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxSurfaceSmiley", 0, "SetBoxSurfaceSmiley"};
    if (!c) return 0;
    arg_num(&k, "surface", (double)surface);
    arg_num(&k, "smiley", (double)smiley);
    remember(c, &k);
    return 1;
}

int CppSetBoxSurfaceExcluded(void* cppControl, int16_t surface, int16_t excluded)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxSurfaceExcluded", 0, "SetBoxSurfaceExcluded"};
    if (!c) return 0;
    arg_num(&k, "surface", (double)surface);
    arg_num(&k, "excluded", (double)excluded);
    remember(c, &k);
    return 1;
}

int CppSetBoxSurfaceActive(void* cppControl, int16_t surface)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxSurfaceActive", 0, "SetBoxSurfaceActive"};
    if (!c) return 0;
    arg_num(&k, "surface", (double)surface);
    remember(c, &k);
    return 1;
}

int CppSetBoxSurfaceSelected(void* cppControl, int16_t surface)
{
    struct control *c = control_of(cppControl);
    struct call k = {"BoxSurfaceSelected", 0, "SetBoxSurfaceSelected"};
    if (!c) return 0;
    arg_num(&k, "surface", (double)surface);
    remember(c, &k);
    return 1;
}

int CppGetActiveBoxSurface(void* cppControl, int16_t* surface)
{
    double v[1] = {0};
    const char *s = NULL;
    struct control *c = control_of(cppControl);
    if (!c) return 0;
    recall(c, "ActiveBoxSurface", 0, v, 1, &s);
    *surface = (int16_t)v[0];
    free((void *)s);
    return 1;
}

int CppUpdateLayout(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"UpdateLayout", 0, "UpdateLayout"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppUpdateColorScaleScheme(void* cppControl)
{
    struct control *c = control_of(cppControl);
    struct call k = {"UpdateColorScaleScheme", 0, "UpdateColorScaleScheme"};
    if (!c) return 0;
    remember(c, &k);
    return 1;
}

int CppSetElementActive(void* cppControl, int16_t elementActive)
{
    struct control *c = control_of(cppControl);
    struct call k = {"ElementActive", 0, "SetElementActive"};
    if (!c) return 0;
    arg_num(&k, "elementActive", (double)elementActive);
    remember(c, &k);
    return 1;
}

int CppUpdateSegment(void* cppControl, int16_t row, int16_t column, float value, int16_t smiley, const char* text)
{
    struct control *c = control_of(cppControl);
    struct call k = {"UpdateSegment", 0, "UpdateSegment"};
    if (!c) return 0;
    arg_num(&k, "row", (double)row);
    arg_num(&k, "column", (double)column);
    arg_num(&k, "value", (double)value);
    arg_num(&k, "smiley", (double)smiley);
    arg_str(&k, "text", text ? strdup(text) : NULL);
    remember(c, &k);
    return 1;
}
