/* Stand-in for the Windows system DLLs (user32, gdi32, comctl32, shell32, shlwapi, uxtheme, kernel32)
   that the product calls through DllImport, for running under Mono on Linux. Window, GDI, menu, theme and
   cursor calls answer as Windows does for an unknown window; SHFileOperation, FindFirstFile/FindNextFile,
   StrCmpLogicalW do real work, reading '\' in paths as '/'. Strings are UTF-16 (uint16_t), LP64. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <fnmatch.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <wctype.h>
#pragma GCC diagnostic ignored "-Wunused-parameter"

typedef uint16_t u16;
typedef void *H;
#define R(v, f, ...) intptr_t f(__VA_ARGS__) { return v; }

/* user32, gdi32, comctl32, uxtheme, shell32, kernel32: no windows exist here */
R(0, GetScrollBarInfo, H w, unsigned id, void *p) R(0, CreateIconIndirect, void *p) R(0, GetDlgCtrlID, H w)
R(0, SetWindowTextW, H w, const u16 *s) R(0, GetWindowPlacement, H w, void *p) R(0, SetWindowPlacement, H w, void *p)
R(0, EnumChildWindows, H w, void *f, H p) R(0, EnumWindows, void *f, H p) R(0, SendMessageW, H w, unsigned m, H a, H b)
R(0, ReleaseCapture, void) R(0, GetForegroundWindow, void) R(0, IsWindow, H w) R(0, IsWindowVisible, H w)
R(0, ScreenToClient, H w, void *p) R(0, SetWindowPos, H w, H a, int x, int y, int cx, int cy, unsigned f)
R(0, SetParent, H w, H p) R(0, FindWindowW, const u16 *c, const u16 *n) R(0, MoveWindow, H w, int x, int y, int cx, int cy, int r)
R(0, GetWindowDC, H w) R(0, ReleaseDC, H w, H dc) R(0, GetWindowLongW, H w, int i) R(0, GetWindowLongPtrW, H w, int i)
R(0, SetWindowLongW, H w, int i, int v) R(0, SetWindowLongPtrW, H w, int i, H v) R(0, GetSystemMenu, H w, int r)
R(-1, EnableMenuItem, H m, unsigned i, unsigned e) R(0, GetScrollPos, H w, int b) R(0, CopyIcon, H i)
R(0, GetIconInfo, H i, void *p) R(0, DestroyIcon, H i) R(0, CreateSolidBrush, unsigned c) R(-1, SetBkColor, H dc, unsigned c)
R(0, DeleteObject, H o) R(0, ImageList_Create, int cx, int cy, unsigned f, int n, int g) R(0, ImageList_Destroy, H l)
R(0, SetWindowTheme, H w, const u16 *a, const u16 *b) R(0, SHChangeNotify, int e, unsigned f, H a, H b)
R(1, SetDllDirectory, const char *p)

int GetWindowRect(H w, int32_t *r) { memset(r, 0, 16); return 0; }
int GetClientRect(H w, int32_t *r) { memset(r, 0, 16); return 0; }
int GetCursorInfo(int32_t *c) { memset(c + 1, 0, 20); return 0; }
int SystemParametersInfoW(unsigned a, unsigned p, void *v, unsigned f) { if (a == 0x26 && v) *(int32_t *)v = 0; return 0; }
int GetClassName(H w, char *b, int n) { if (b && n > 0) *b = 0; return 0; }
intptr_t FindExecutable(const char *f, const char *d, char *r) { if (r) *r = 0; return 31; /* SE_ERR_NOASSOC */ }

/* UTF-16 -> malloc'ed UTF-8 with '\' as '/' */
static char *to8(const u16 *s)
{
	size_t n = 0;
	while (s[n]) n++;
	char *o = malloc(3 * n + 1), *p = o;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c == '\\') c = '/';
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) *p++ = 0xC0 | c >> 6;
		else if (c < 0x10000) *p++ = 0xE0 | c >> 12, *p++ = 0x80 | (c >> 6 & 63);
		else *p++ = 0xF0 | c >> 18, *p++ = 0x80 | (c >> 12 & 63), *p++ = 0x80 | (c >> 6 & 63);
		if (c >= 0x80) *p++ = 0x80 | (c & 63);
	}
	*p = 0;
	return o;
}

/* UTF-8 -> UTF-16 into o[max]; returns the length */
static size_t to16(const char *s, u16 *o, size_t max)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t n = 0;
	while (*p && n + 1 < max) {
		uint32_t c = *p++;
		int k = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (k) c &= 0x3F >> k;
		while (k-- > 0 && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 63);
		if (c < 0x10000) o[n++] = c;
		else if (n + 2 < max) c -= 0x10000, o[n++] = 0xD800 | c >> 10, o[n++] = 0xDC00 | (c & 0x3FF);
		else break;
	}
	o[n] = 0;
	return n;
}

static char *join(const char *d, const char *n)
{
	char *r;
	return asprintf(&r, "%s%s%s", d, d[strlen(d) - 1] == '/' ? "" : "/", n) < 0 ? NULL : r;
}

static int isdir(const char *p) { struct stat st; return !stat(p, &st) && S_ISDIR(st.st_mode); }
static int exists(const char *p) { struct stat st; return !lstat(p, &st); }
static int dots(const char *n) { return !strcmp(n, ".") || !strcmp(n, ".."); }

/* ---- shell32 SHFileOperation ---- */
typedef struct { H hwnd; uint32_t func; const u16 *from, *to; uint16_t flags; int32_t aborted; void *maps; const u16 *title; } SHOP;
typedef struct { u16 *old, *new; int32_t cold, cnew; } MAP;
typedef struct { uint32_t count; MAP *first; } MAPS;

static int copyfile(const char *s, const char *d, struct stat *st)
{
	char b[65536];
	ssize_t n = -1;
	int in = open(s, O_RDONLY), out = in < 0 ? -1 : open(d, O_WRONLY | O_CREAT | O_TRUNC, st->st_mode & 0777);
	if (out >= 0) {
		while ((n = read(in, b, sizeof b)) > 0)
			if (write(out, b, n) != n) { n = -1; break; }
		struct timespec t[2] = { st->st_atim, st->st_mtim };
		futimens(out, t);
		close(out);
	}
	if (in >= 0) close(in);
	return n ? -1 : 0;
}

typedef int (*walkfn)(const char *, const char *);
static int walk(const char *s, const char *d, walkfn f)
{
	DIR *D = opendir(s);
	struct dirent *e;
	int r = D ? 0 : -1;
	while (!r && (e = readdir(D))) {
		if (dots(e->d_name)) continue;
		char *a = join(s, e->d_name), *b = d ? join(d, e->d_name) : NULL;
		r = f(a, b);
		free(a), free(b);
	}
	if (D) closedir(D);
	return r;
}

static int copy(const char *s, const char *d)
{
	struct stat st;
	if (stat(s, &st)) return -1;
	if (!S_ISDIR(st.st_mode)) return copyfile(s, d, &st);
	if (mkdir(d, 0777) && !(errno == EEXIST && isdir(d))) return -1;
	return walk(s, d, copy);
}

static int del(const char *p, const char *unused)
{
	struct stat st;
	if (lstat(p, &st)) return -1;
	if (!S_ISDIR(st.st_mode)) return unlink(p);
	return walk(p, NULL, del) ? -1 : rmdir(p);
}

static int move(const char *s, const char *d)
{
	return rename(s, d) && (copy(s, d) || del(s, NULL)) ? -1 : 0;
}

static void mkparents(char *p)
{
	for (char *q = strchr(p + 1, '/'); q; q = strchr(q + 1, '/')) {
		*q = 0;
		mkdir(p, 0777);
		*q = '/';
	}
}

/* "name - Copy.ext", then "name - Copy (2).ext", ... */
static char *newname(const char *t, int dir)
{
	const char *b = strrchr(t, '/'), *x = dir ? NULL : strrchr(b ? b + 1 : t, '.');
	if (!x || x == (b ? b + 1 : t)) x = t + strlen(t);
	char *r = NULL, n[16] = "";
	for (int k = 1; !r || exists(r); k++) {
		free(r);
		if (k > 1) snprintf(n, sizeof n, " (%d)", k);
		if (asprintf(&r, "%.*s - Copy%s%s", (int)(x - t), t, n, x) < 0) return NULL;
	}
	return r;
}

static char **list(const u16 *p, int *n)
{
	char **v = NULL;
	for (*n = 0; p && *p; p++) {
		v = realloc(v, (*n + 1) * sizeof *v);
		char *s = v[(*n)++] = to8(p);
		for (size_t l = strlen(s); l > 1 && s[l - 1] == '/';) s[--l] = 0;
		while (*p) p++;
	}
	return v;
}

static u16 *wdup(const char *s, int32_t *len)
{
	size_t m = strlen(s) + 1;
	u16 *o = malloc(m * 2);
	*len = to16(s, o, m);
	return o;
}

int SHFileOperationW(SHOP *op)
{
	int nf, nt, rc = 0;
	char **from = list(op->from, &nf), **to = list(op->to, &nt);
	MAP *m = NULL;
	uint32_t nm = 0;
	for (int i = 0; i < nf && !rc; i++) {
		const char *s = from[i];
		char *t = NULL;
		struct stat st;
		if (lstat(s, &st)) { rc = 2; break; } /* ERROR_FILE_NOT_FOUND */
		if (op->func == 3) { rc = del(s, NULL) ? 1026 : 0; continue; }
		if (op->func < 1 || op->func > 4 || !nt) { rc = 1026; break; }
		if ((op->flags & 1) && nt == nf) t = strdup(to[i]);
		else if (op->func != 4 && (nf > 1 || isdir(to[0]))) t = join(to[0], strrchr(s, '/') ? strrchr(s, '/') + 1 : s);
		else t = strdup(to[0]);
		size_t ls = strlen(s);
		int same = !strcmp(s, t);
		if (!strncmp(s, t, ls) && t[ls] == '/') rc = 118; /* DE_DESTSUBTREE */
		else if (same && op->func != 2) ; /* moved onto itself: nothing to do */
		else if (exists(t) && (op->flags & 8)) { /* FOF_RENAMEONCOLLISION */
			char *r = newname(t, S_ISDIR(st.st_mode));
			if (op->flags & 0x20) {
				m = realloc(m, (nm + 1) * sizeof *m);
				m[nm].old = wdup(t, &m[nm].cold), m[nm].new = wdup(r, &m[nm].cnew), nm++;
			}
			free(t), t = r, same = 0;
		} else if (same) rc = 113; /* DE_SAMEFILE */
		else if (!same && op->func == 4 && exists(t)) rc = 183; /* ERROR_ALREADY_EXISTS */
		if (!rc && !same) {
			mkparents(t);
			rc = (op->func == 2 ? copy(s, t) : move(s, t)) ? 1026 : 0; /* DE_UNKNOWN_ERROR */
		}
		free(t);
	}
	for (int i = 0; i < nf; i++) free(from[i]);
	for (int i = 0; i < nt; i++) free(to[i]);
	free(from), free(to);
	op->aborted = rc != 0;
	op->maps = NULL;
	if (nm) {
		MAPS *h = malloc(sizeof *h);
		h->count = nm, h->first = m;
		op->maps = h;
	}
	return rc;
}
int SHFileOperation(SHOP *op) __attribute__((alias("SHFileOperationW")));

int SHFreeNameMappings(MAPS *h)
{
	for (uint32_t i = 0; h && i < h->count; i++) free(h->first[i].old), free(h->first[i].new);
	if (h) free(h->first), free(h);
	return 0;
}

/* ---- kernel32 FindFirstFileW / FindNextFileW / FindClose ---- */
typedef struct { uint32_t attrs, t[6], hi, lo, r0, r1; u16 name[260], alt[14]; } FIND;
typedef struct { char *dir, **names; int n, i; } FH;

static int order(const void *a, const void *b)
{
	const char *x = *(char *const *)a, *y = *(char *const *)b;
	int dx = !strcmp(x, ".") ? 0 : !strcmp(x, "..") ? 1 : 2, dy = !strcmp(y, ".") ? 0 : !strcmp(y, "..") ? 1 : 2;
	return dx != dy ? dx - dy : strcasecmp(x, y);
}

static void ft(uint32_t *o, struct timespec t)
{
	uint64_t v = ((uint64_t)t.tv_sec + 11644473600ULL) * 10000000 + t.tv_nsec / 100;
	o[0] = v, o[1] = v >> 32;
}

static void fill(FH *h, FIND *f)
{
	struct stat st;
	const char *n = h->names[h->i];
	char *p = join(h->dir, n);
	if (stat(p, &st) && lstat(p, &st)) memset(&st, 0, sizeof st);
	free(p);
	memset(f, 0, sizeof *f);
	int d = S_ISDIR(st.st_mode);
	f->attrs = (d ? 0x10 : 0) | (n[0] == '.' && !dots(n) ? 2 : 0) | (!d && !(st.st_mode & 0222) ? 1 : 0);
	if (!f->attrs) f->attrs = 0x80;
	ft(f->t, st.st_ctim), ft(f->t + 2, st.st_atim), ft(f->t + 4, st.st_mtim);
	if (!d) f->hi = (uint64_t)st.st_size >> 32, f->lo = (uint32_t)st.st_size;
	to16(n, f->name, 260);
}

int FindClose(FH *h)
{
	if (!h || h == (H)-1) return 0;
	for (int i = 0; i < h->n; i++) free(h->names[i]);
	free(h->names), free(h->dir), free(h);
	return 1;
}

H FindFirstFileW(const u16 *pat, FIND *f)
{
	char *p = to8(pat), *s = strrchr(p, '/');
	const char *m = s ? s + 1 : p;
	FH *h = calloc(1, sizeof *h);
	if (s) *s = 0;
	h->dir = strdup(!s ? "." : s == p ? "/" : p);
	if (!strcmp(m, "*.*")) m = "*";
	DIR *D = opendir(h->dir);
	int found = D != NULL;
	struct dirent *e;
	while (D && (e = readdir(D)))
		if (!fnmatch(m, e->d_name, FNM_CASEFOLD)) {
			h->names = realloc(h->names, (h->n + 1) * sizeof *h->names);
			h->names[h->n++] = strdup(e->d_name);
		}
	if (D) closedir(D);
	free(p);
	if (!h->n) {
		FindClose(h);
		memset(f, 0, sizeof *f);
		errno = found ? 2 : 3; /* ERROR_FILE_NOT_FOUND / ERROR_PATH_NOT_FOUND */
		return (H)-1;
	}
	qsort(h->names, h->n, sizeof *h->names, order);
	fill(h, f);
	return h;
}

int FindNextFileW(FH *h, FIND *f)
{
	if (!h || h == (H)-1 || ++h->i >= h->n) {
		memset(f, 0, sizeof *f);
		errno = 18; /* ERROR_NO_MORE_FILES */
		return 0;
	}
	fill(h, f);
	return 1;
}

/* A find handle is no file handle: Windows answers INVALID_FILE_SIZE, ERROR_INVALID_HANDLE. */
int GetFileSize(H h, uint32_t *high) { errno = 6; return -1; }

/* ---- shlwapi ---- */
static int dig(u16 c) { return c >= '0' && c <= '9'; }

int StrCmpLogicalW(const u16 *a, const u16 *b)
{
	if (!a || !b) return (a != NULL) - (b != NULL);
	while (*a && *b) {
		if (dig(*a) && dig(*b)) {
			while (*a == '0') a++;
			while (*b == '0') b++;
			const u16 *x = a, *y = b;
			while (dig(*x)) x++;
			while (dig(*y)) y++;
			if (x - a != y - b) return x - a < y - b ? -1 : 1;
			for (; a < x; a++, b++)
				if (*a != *b) return *a < *b ? -1 : 1;
			continue;
		}
		wint_t c = towlower(*a++), d = towlower(*b++);
		if (c != d) return c < d ? -1 : 1;
	}
	return (*a != 0) - (*b != 0);
}
