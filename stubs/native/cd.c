/*
 * Stand-in for the "cd" native plug-in (the maker's protection library).
 *
 * What the C# side calls (GameMode, Login, mBaaSManager, PlayerData, ResourceManager,
 * AccountInputPanelController, DataProtector, DataChecker):
 *   InitInstance / CleanUpInstance  keep / drop the ten C# callbacks (Cryptograph.*)
 *   CharM IntM UIntM LongM ULongM   mask by XOR with a fixed pattern (applying twice gives v back;
 *                                   CharM keeps the low byte, so a bool stays 0 or 1)
 *   SingleM DoubleM                 hand the value back unchanged (a XOR could make a signalling NaN)
 *   SumBool SumUInt                 fold a checksum
 *   MCR2   hands the data file's text (m_d[0..m_c)) on into m_s: the tables ship as plain CSV,
 *          so there is no key and nothing to decrypt
 *   MCRS   fills m_f through callback RS
 *   MCH    hashes the file m_f through callback H; when the hash is missing or differs from m_h,
 *          or callback B (Cryptograph.Check) reports a non-genuine app, records the verdict
 *   IsCheat  the verdict of MCH (false until MCH has run)
 *   MCF    makes the transfer file name through callback E2 (Cryptograph.GetHs) from m_f + m_i
 *   U      does nothing
 * Nothing here knows or accepts a key: the integrity check stays in force.
 *
 * Memory: every struct comes in as a pointer to the marshaller's native copy of a C# struct
 * (ref, Sequential, CharSet.Ansi = UTF-8, ByValTStr = NUL-terminated char array of SizeConst
 * bytes); it is valid for the call only and is copied back afterwards. Callbacks are handed a
 * pointer to a struct of the same layout, which they fill in place. Nothing is allocated here.
 */
#include <stdint.h>
#include <string.h>

typedef int32_t BOOL32;		/* C# bool as parameter or return: 4-byte BOOL */

/* Cryptograph.MStringSet */
typedef struct {
	char m_f[512];
	char m_s[1280];
	char m_i[256];
	char m_k[256];
	int32_t m_c;
} MStringSet;			/* 2308 bytes */

/* Cryptograph.MByteSet */
typedef struct {
	int32_t m_c;
	uint8_t m_d[32 * 1024];
	uint8_t m_i[16];
	uint8_t m_k[32];
	char m_s[32 * 1024];
} MByteSet;			/* 65588 bytes */

/* Cryptograph.MHSet */
typedef struct {
	char m_f[512];
	char m_h[128];
} MHSet;			/* 640 bytes */

typedef char check_mstringset[sizeof(MStringSet) == 2308 ? 1 : -1];
typedef char check_mbyteset[sizeof(MByteSet) == 65588 ? 1 : -1];
typedef char check_mhset[sizeof(MHSet) == 640 ? 1 : -1];

/* GameMode's delegate types */
typedef void (*CallBackE)(MStringSet *ss);	/* Encrypt, GetHs, Password */
typedef void (*CallBackD)(MStringSet *ss);	/* Decryption */
typedef void (*CallBackD2)(MByteSet *ss);	/* Decryption2 */
typedef void (*CallBackS)(const char *s);	/* DebugOut */
typedef void (*CallBackH)(MHSet *ss);		/* HS, RS, RS2 */
typedef BOOL32 (*CallBackB)(void);		/* Check: true = not genuine */

static struct {
	CallBackE e;
	CallBackD d;
	CallBackD2 d2;
	CallBackS s;
	CallBackH h;
	CallBackH rs;
	CallBackH rs2;
	CallBackE e2;
	CallBackB b;
	CallBackE p;
} s_cb;

static int s_cheat = 0;		/* verdict of MCH */

/* ---- callbacks ---------------------------------------------------------------------- */

void InitInstance(CallBackE e, CallBackD d, CallBackD2 d2, CallBackS s, CallBackH h,
		  CallBackH rs, CallBackH rs2, CallBackE e2, CallBackB b, CallBackE p)
{
	s_cb.e = e;
	s_cb.d = d;
	s_cb.d2 = d2;
	s_cb.s = s;
	s_cb.h = h;
	s_cb.rs = rs;
	s_cb.rs2 = rs2;
	s_cb.e2 = e2;
	s_cb.b = b;
	s_cb.p = p;
	s_cheat = 0;		/* a fresh instance has not been checked yet */
}

void CleanUpInstance(void)
{
	memset(&s_cb, 0, sizeof s_cb);
}

void U(void)
{
}

/* ---- masks: XOR with a fixed pattern, so that a mask applied twice gives the value back ---- */

#define PATTERN32_A 0x5A3C96E1u		/* Mask  (b = true)  */
#define PATTERN32_B 0x2D4B78C3u		/* Mask2 (b = false) */
#define PATTERN64_A 0x5A3C96E1C3D2B4A5ull
#define PATTERN64_B 0x2D4B78C3A1E5F607ull

/* the C# side keeps only the low byte ((byte)CharM(b)): the pattern leaves it alone, so 0 and 1 stay 0 and 1 */
int32_t CharM(int32_t v, BOOL32 b)
{
	return (int32_t)((uint32_t)v ^ ((b ? PATTERN32_A : PATTERN32_B) & 0xFFFFFF00u));
}

int32_t IntM(int32_t v, BOOL32 b)
{
	return (int32_t)((uint32_t)v ^ (b ? PATTERN32_A : PATTERN32_B));
}

uint32_t UIntM(uint32_t v, BOOL32 b)
{
	return v ^ (b ? PATTERN32_A : PATTERN32_B);
}

int64_t LongM(int64_t v, BOOL32 b)
{
	return (int64_t)((uint64_t)v ^ (b ? PATTERN64_A : PATTERN64_B));
}

uint64_t ULongM(uint64_t v, BOOL32 b)
{
	return v ^ (b ? PATTERN64_A : PATTERN64_B);
}

float SingleM(float v, BOOL32 b)
{
	(void)b;
	return v;
}

double DoubleM(double v, BOOL32 b)
{
	(void)b;
	return v;
}

/* ---- checksums: an order-dependent fold ---- */

uint32_t SumUInt(uint32_t v, BOOL32 prot, uint32_t total)
{
	uint32_t x = v * 0x9E3779B1u + (prot ? 0x7F4A7C15u : 0x165667B1u);
	x ^= x >> 15;
	return ((total << 5) | (total >> 27)) ^ x;
}

uint32_t SumBool(BOOL32 b, uint32_t total)
{
	return SumUInt(b ? 1u : 0u, 0, total ^ 0xB5u);
}

/* ---- data tables: the text is handed on (plain CSV, UTF-8) ---- */

void MCR2(MByteSet *ss)
{
	int32_t n;
	int32_t from = 0;

	if (ss == NULL) return;
	n = ss->m_c;
	if (n < 0) n = 0;
	if (n > (int32_t)sizeof ss->m_d) n = (int32_t)sizeof ss->m_d;
	/* a UTF-8 byte order mark is not part of the text */
	if (n >= 3 && ss->m_d[0] == 0xEF && ss->m_d[1] == 0xBB && ss->m_d[2] == 0xBF) from = 3;
	n -= from;
	/* m_s holds at most sizeof-1 bytes and a NUL; do not cut a UTF-8 sequence in two */
	if (n > (int32_t)sizeof ss->m_s - 1) {
		n = (int32_t)sizeof ss->m_s - 1;
		while (n > 0 && (ss->m_d[from + n] & 0xC0) == 0x80) n--;
	}
	memmove(ss->m_s, ss->m_d + from, (size_t)n);
	ss->m_s[n] = '\0';
}

/* ---- account transfer: the file name comes from Cryptograph.GetHs (m_s = f(m_f, m_i)) ---- */

void MCF(MStringSet *ss)
{
	if (ss == NULL) return;
	ss->m_s[0] = '\0';
	if (s_cb.e2 != NULL) s_cb.e2(ss);
}

/* ---- integrity check ---- */

/* m_f = the key the Login row is looked up by: the app's version, through callback RS */
void MCRS(MHSet *ss)
{
	if (ss == NULL) return;
	ss->m_f[0] = '\0';
	if (s_cb.rs != NULL) s_cb.rs(ss);
}

/* in: m_f = the app's package path, m_h = the expected hash (from the server).
   The file is hashed through callback H; a missing callback, an empty hash (file not readable),
   a different hash or a non-genuine app (callback B) is a verdict of tampering. The verdict stays. */
void MCH(MHSet *ss)
{
	MHSet work;
	int bad = 0;

	if (ss == NULL) {
		s_cheat = 1;
		return;
	}
	memset(&work, 0, sizeof work);
	memcpy(work.m_f, ss->m_f, sizeof work.m_f);
	work.m_f[sizeof work.m_f - 1] = '\0';

	if (s_cb.h == NULL || s_cb.b == NULL) {
		bad = 1;
	} else {
		s_cb.h(&work);
		work.m_h[sizeof work.m_h - 1] = '\0';
		if (work.m_h[0] == '\0' || strncmp(work.m_h, ss->m_h, sizeof work.m_h) != 0) bad = 1;
		if (s_cb.b()) bad = 1;
	}
	if (bad) s_cheat = 1;
}

BOOL32 IsCheat(void)
{
	return s_cheat ? 1 : 0;
}
