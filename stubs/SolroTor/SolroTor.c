/*
 * Stand-in for SolroTor, the native media converter engine ("@executable_path/SolroTor.dylib")
 * behind the converter's WSMediaConverterLib. It has the entry points that class
 * imports and hands each queued file on to Debian's ffmpeg (found on PATH).
 *
 *   addConvertFile(cb, BSTR in, StructMediaEncodeParam *p, BSTR out)  queue a job; cb(i, 0, 1)
 *   startConvert()   a worker thread runs the queue, one ffmpeg at a time, until it is empty:
 *                    cb(i, 0..99, 3) while encoding, cb(i, 100, 7) at the end of each job
 *   pauseConvert() / resumeConvert()   stop/continue the running ffmpeg and the queue
 *   stopConvert()    kill the running ffmpeg
 *   cleanObject()    drop the jobs still waiting
 * The engine has no failure code: a job that fails or is stopped ends with 7 and leaves no output
 * file. The container follows the output file's extension; codecs follow the FourCC table below.
 * Resize styles are the device model's EPVideoResizeStyle codes. Build: gcc -shared -fPIC SolroTor.c -lpthread
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

typedef void (*convert_cb)(int taskIndex, int progressVal, int stage);

/* StructMediaEncodeParam as the managed side lays it out (160 bytes). */
typedef struct {
	uint64_t FourCC, videoFourCC;
	int32_t nWidth, nHeight;
	uint64_t dFrameRate;
	int32_t nBitrate, bIsVBR, nMaxBitrate;
	uint32_t nResizeStyle, nInterpolation;
	uint64_t dwCompression;
	int32_t nBitsDepth;
	uint64_t dwFormat, dwNorm, dwAspect;
	int32_t bFieldEnc;
	uint64_t audioFourCC;
	int32_t nSampleRate, nChannels, nBitsPerSample, autoBitrate;
	uint64_t left, top, right, bottom;
} encode_param;
_Static_assert(sizeof(encode_param) == 160, "StructMediaEncodeParam is 160 bytes");
_Static_assert(offsetof(encode_param, audioFourCC) == 104, "StructMediaEncodeParam layout");

typedef struct job {
	int index;
	convert_cb cb;
	char *in, *out;
	encode_param p;
	struct job *next;
} job;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;
static job *head, *tail;
static int running, paused, stop_requested, next_index;
static pid_t child;
static pthread_t worker;

/* A BSTR is UTF-16LE with its byte length in the 4 bytes before the pointer. */
static char *bstr_to_utf8(const uint16_t *s)
{
	size_t n = s ? ((const uint32_t *)s)[-1] / 2 : 0, i;
	char *o = malloc(n * 3 + 1), *q = o;
	for (i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) {
			*q++ = c;
		} else if (c < 0x800) {
			*q++ = 0xC0 | c >> 6; *q++ = 0x80 | (c & 63);
		} else if (c < 0x10000) {
			*q++ = 0xE0 | c >> 12; *q++ = 0x80 | (c >> 6 & 63); *q++ = 0x80 | (c & 63);
		} else {
			*q++ = 0xF0 | c >> 18; *q++ = 0x80 | (c >> 12 & 63);
			*q++ = 0x80 | (c >> 6 & 63); *q++ = 0x80 | (c & 63);
		}
	}
	*q = 0;
	return o;
}

/* FourCC (first character in the low byte) -> ffmpeg encoder; NULL lets ffmpeg pick. */
static const char *encoder_for(uint64_t fourcc)
{
	static const char *table[][2] = {
		{ "h264", "libx264" }, { "avc1", "libx264" }, { "x264", "libx264" },
		{ "mp4v", "mpeg4" }, { "xvid", "mpeg4" }, { "divx", "mpeg4" }, { "fmp4", "mpeg4" },
		{ "mp4a", "aac" }, { "aac ", "aac" }, { "mp3 ", "libmp3lame" }, { ".mp3", "libmp3lame" },
	};
	char cc[5];
	size_t i;
	for (i = 0; i < 4; i++)
		cc[i] = (char)(fourcc >> (8 * i));
	cc[4] = 0;
	for (i = 0; i < sizeof table / sizeof table[0]; i++)
		if (strcasecmp(cc, table[i][0]) == 0)
			return table[i][1];
	return NULL;
}

/* Video filter for a W x H output in one of the resize styles. */
static void scale_filter(char *vf, size_t size, const encode_param *p)
{
	int w = p->nWidth & ~1, h = p->nHeight & ~1;
	const char *fit = "force_original_aspect_ratio=decrease:force_divisible_by=2";
	switch (p->nResizeStyle) {
	case 1: /* KeepScale */
		snprintf(vf, size, "scale=%d:%d:%s", w, h, fit); break;
	case 2: /* ResizeTo16_9 */
	case 3: /* ResizeTo4_3 */ {
		int num = p->nResizeStyle == 2 ? 16 : 4, den = p->nResizeStyle == 2 ? 9 : 3;
		int sw = w, sh = w * den / num;
		if (sh > h) { sh = h; sw = h * num / den; }
		snprintf(vf, size, "scale=%d:%d,setsar=1,pad=%d:%d:(ow-iw)/2:(oh-ih)/2", sw & ~1, sh & ~1, w, h);
		break;
	}
	case 4: /* LetterBox */
		snprintf(vf, size, "scale=%d:%d:%s,setsar=1,pad=%d:%d:(ow-iw)/2:(oh-ih)/2", w, h, fit, w, h); break;
	case 5: /* PanScan */
		snprintf(vf, size, "scale=%d:%d:force_original_aspect_ratio=increase,crop=%d:%d,setsar=1", w, h, w, h); break;
	default: /* FullScreen */
		snprintf(vf, size, "scale=%d:%d,setsar=1", w, h); break;
	}
}

/* Starts ffmpeg for the job with stdout and stderr on one pipe; returns the pipe's read end. */
static int spawn_ffmpeg(const job *j, pid_t *pid)
{
	char vb[32], fr[32], ab[32], ar[32], ac[32], vf[256];
	const char *argv[48];
	const encode_param *p = &j->p;
	const char *venc = encoder_for(p->videoFourCC), *aenc = encoder_for(p->audioFourCC);
	int n = 0, fds[2], rc;
	posix_spawn_file_actions_t fa;

	argv[n++] = "ffmpeg"; argv[n++] = "-nostdin"; argv[n++] = "-hide_banner"; argv[n++] = "-nostats";
	argv[n++] = "-stats_period"; argv[n++] = "0.05"; argv[n++] = "-y"; argv[n++] = "-i"; argv[n++] = j->in;
	if (p->videoFourCC == 0) {
		argv[n++] = "-vn";
	} else {
		if (venc) { argv[n++] = "-c:v"; argv[n++] = venc; }
		if (venc && strcmp(venc, "libx264") == 0) { argv[n++] = "-pix_fmt"; argv[n++] = "yuv420p"; }
		if (p->nBitrate > 0) { snprintf(vb, sizeof vb, "%dk", p->nBitrate); argv[n++] = "-b:v"; argv[n++] = vb; }
		if (p->dFrameRate > 0) { snprintf(fr, sizeof fr, "%llu", (unsigned long long)p->dFrameRate); argv[n++] = "-r"; argv[n++] = fr; }
		if (p->nWidth > 1 && p->nHeight > 1) { scale_filter(vf, sizeof vf, p); argv[n++] = "-vf"; argv[n++] = vf; }
	}
	if (aenc) { argv[n++] = "-c:a"; argv[n++] = aenc; }
	if (p->autoBitrate > 0) { snprintf(ab, sizeof ab, "%dk", p->autoBitrate); argv[n++] = "-b:a"; argv[n++] = ab; }
	if (p->nSampleRate > 0) { snprintf(ar, sizeof ar, "%d", p->nSampleRate); argv[n++] = "-ar"; argv[n++] = ar; }
	if (p->nChannels > 0) { snprintf(ac, sizeof ac, "%d", p->nChannels); argv[n++] = "-ac"; argv[n++] = ac; }
	argv[n++] = "-progress"; argv[n++] = "pipe:1"; argv[n++] = j->out; argv[n] = NULL;

	if (pipe2(fds, O_CLOEXEC) != 0)
		return -1;
	posix_spawn_file_actions_init(&fa);
	posix_spawn_file_actions_adddup2(&fa, fds[1], 1);
	posix_spawn_file_actions_adddup2(&fa, fds[1], 2);
	rc = posix_spawnp(pid, "ffmpeg", &fa, NULL, (char *const *)argv, environ);
	posix_spawn_file_actions_destroy(&fa);
	close(fds[1]);
	if (rc != 0) {
		close(fds[0]);
		return -1;
	}
	return fds[0];
}

/* Runs one job: reports progress from ffmpeg's "Duration:" and "out_time_us=" lines. */
static void run_job(job *j)
{
	pid_t pid = 0;
	int status = -1, fd, last = 0, failed;
	long long total = 0, done;
	char line[1024];
	FILE *f;

	j->cb(j->index, 0, 3);
	pthread_mutex_lock(&lock);
	fd = spawn_ffmpeg(j, &pid);
	child = fd < 0 ? 0 : pid;
	if (child && paused)
		kill(child, SIGSTOP);
	pthread_mutex_unlock(&lock);
	if (fd >= 0) {
		f = fdopen(fd, "r");
		while (fgets(line, sizeof line, f)) {
			char *d = strstr(line, "Duration: ");
			int hh, mm;
			double ss;
			if (d && total == 0 && sscanf(d + 10, "%d:%d:%lf", &hh, &mm, &ss) == 3)
				total = (long long)(((hh * 60 + mm) * 60 + ss) * 1e6);
			if (total > 0 && sscanf(line, "out_time_us=%lld", &done) == 1) {
				int pct = done <= 0 ? 0 : done >= total ? 99 : (int)(done * 100 / total);
				if (pct != last)
					j->cb(j->index, last = pct, 3);
			}
		}
		fclose(f);
		waitpid(pid, &status, 0);
	}
	pthread_mutex_lock(&lock);
	child = 0;
	failed = stop_requested || !WIFEXITED(status) || WEXITSTATUS(status) != 0;
	stop_requested = 0;
	pthread_mutex_unlock(&lock);
	if (failed)
		unlink(j->out);
	j->cb(j->index, 100, 7);
}

static void *work(void *arg)
{
	(void)arg;
	for (;;) {
		job *j;
		pthread_mutex_lock(&lock);
		while (head && paused)
			pthread_cond_wait(&wake, &lock);
		if (!head) {
			/* The queue is done: the thread ends (and leaves the runtime that it called into). */
			running = 0;
			pthread_mutex_unlock(&lock);
			return NULL;
		}
		j = head;
		head = j->next;
		if (!head)
			tail = NULL;
		pthread_mutex_unlock(&lock);
		run_job(j);
		free(j->in);
		free(j->out);
		free(j);
	}
	return NULL;
}

void addConvertFile(convert_cb cb, const uint16_t *filePath, const encode_param *param, const uint16_t *outFile)
{
	job *j = calloc(1, sizeof *j);
	j->cb = cb;
	j->in = bstr_to_utf8(filePath);
	j->out = bstr_to_utf8(outFile);
	if (param)
		j->p = *param;
	pthread_mutex_lock(&lock);
	j->index = next_index++;
	if (tail)
		tail->next = j;
	else
		head = j;
	tail = j;
	pthread_mutex_unlock(&lock);
	cb(j->index, 0, 1);
}

void startConvert(void)
{
	pthread_mutex_lock(&lock);
	if (!running && pthread_create(&worker, NULL, work, NULL) == 0) {
		pthread_detach(worker);
		running = 1;
	}
	pthread_cond_broadcast(&wake);
	pthread_mutex_unlock(&lock);
}

void pauseConvert(void)
{
	pthread_mutex_lock(&lock);
	paused = 1;
	if (child)
		kill(child, SIGSTOP);
	pthread_mutex_unlock(&lock);
}

void resumeConvert(void)
{
	pthread_mutex_lock(&lock);
	paused = 0;
	if (child)
		kill(child, SIGCONT);
	pthread_cond_broadcast(&wake);
	pthread_mutex_unlock(&lock);
}

void stopConvert(void)
{
	pthread_mutex_lock(&lock);
	if (child) {
		stop_requested = 1;
		kill(child, SIGKILL);
	}
	pthread_mutex_unlock(&lock);
}

void cleanObject(void)
{
	pthread_mutex_lock(&lock);
	while (head) {
		job *j = head;
		head = j->next;
		free(j->in);
		free(j->out);
		free(j);
	}
	tail = NULL;
	pthread_mutex_unlock(&lock);
}
