/*
 * Stand-in for the ICP DAS WinPAC controller's native DLLs (coredll.dll, Regedit.dll,
 * XPAC_Utility1.dll, toolhelp.dll), so that Backup_Utility.exe runs under Mono on Linux.
 * Only the functions the program calls. The registry is Mono's own store (the one
 * Microsoft.Win32.Registry shows), the process table is this stand-in's own static table.
 * Build: gcc -shared -fPIC -o libwinpac.so stubs/WinPAC/winpac.c
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <limits.h>
#include <pwd.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

typedef int (*progress_func)(int percent);

/* ---- coredll.dll ---- */

/* The running program: the first argument ending in .exe, made absolute; out holds PATH_MAX. */
static int program_path(char *out)
{
	char args[65536];
	char cwd[PATH_MAX];
	FILE *f = fopen("/proc/self/cmdline", "rb");
	size_t n;
	char *arg;

	if (f == NULL)
		return 0;
	n = fread(args, 1, sizeof(args) - 1, f);
	fclose(f);
	args[n] = '\0';
	for (arg = args; arg < args + n; arg += strlen(arg) + 1)
	{
		size_t len = strlen(arg);

		if (len < 4 || strcasecmp(arg + len - 4, ".exe") != 0)
			continue;
		if (realpath(arg, out) != NULL)
			return 1;
		if (arg[0] == '/' || getcwd(cwd, sizeof(cwd)) == NULL)
			snprintf(out, PATH_MAX, "%.4000s", arg);
		else
			snprintf(out, PATH_MAX, "%.2047s/%.2047s", strcmp(cwd, "/") == 0 ? "" : cwd, arg);
		return 1;
	}
	return 0;
}

unsigned int GetModuleFileName(void *hModule, char *buf, int nSize)
{
	char path[PATH_MAX];

	(void)hModule;
	if (buf == NULL || nSize <= 0 || !program_path(path))
		return 0;
	snprintf(buf, nSize, "%s", path);
	return strlen(buf);
}

int DeactivateDevice(void *h)
{
	(void)h;
	return 1;
}

/* ---- toolhelp.dll: the device's process table ---- */

#define PROCESS_COUNT 9
#define PROCESSENTRY32_SIZE 564

struct process
{
	unsigned int pid;
	char name[260];
	int running;
};

struct snapshot
{
	int count;
	int next;
	struct process list[PROCESS_COUNT];
};

static struct process processes[PROCESS_COUNT];
static int processes_ready;

static void init_processes(void)
{
	static const char *names[PROCESS_COUNT] =
	{
		"NK.EXE", "filesys.exe", "device.exe", "gwes.exe", "services.exe",
		"explorer.exe", NULL, "Monitor.exe", "Logger.exe"
	};
	char path[PATH_MAX];
	int i;

	if (processes_ready)
		return;
	for (i = 0; i < PROCESS_COUNT; i++)
	{
		const char *name = names[i];

		if (name == NULL)
			name = program_path(path) ? strrchr(path, '/') + 1 : "Backup_Utility.exe";
		processes[i].pid = 0x1000 * (i + 1) + 2;
		snprintf(processes[i].name, sizeof(processes[i].name), "%s", name);
		processes[i].running = 1;
	}
	processes_ready = 1;
}

static void put32(unsigned char *p, unsigned int v)
{
	p[0] = v & 0xff;
	p[1] = (v >> 8) & 0xff;
	p[2] = (v >> 16) & 0xff;
	p[3] = (v >> 24) & 0xff;
}

/* Fills a Windows CE PROCESSENTRY32; the name is ASCII, written as UTF-16LE. */
static void fill_entry(unsigned char *pe, const struct process *p)
{
	int i;

	memset(pe, 0, PROCESSENTRY32_SIZE);
	put32(pe + 0, PROCESSENTRY32_SIZE);
	put32(pe + 4, 1);
	put32(pe + 8, p->pid);
	put32(pe + 20, 1);
	for (i = 0; p->name[i] != '\0' && i < 259; i++)
		pe[36 + 2 * i] = (unsigned char)p->name[i];
}

void *CreateToolhelp32Snapshot(unsigned int flags, unsigned int pid)
{
	struct snapshot *s = calloc(1, sizeof(*s));
	int i;

	(void)flags;
	(void)pid;
	if (s == NULL)
		return NULL;
	init_processes();
	for (i = 0; i < PROCESS_COUNT; i++)
	{
		if (processes[i].running)
			s->list[s->count++] = processes[i];
	}
	return s;
}

int Process32Next(void *snap, unsigned char *pe)
{
	struct snapshot *s = snap;

	if (s == NULL || pe == NULL || s->next >= s->count)
		return 0;
	fill_entry(pe, &s->list[s->next++]);
	return 1;
}

int Process32First(void *snap, unsigned char *pe)
{
	if (snap == NULL)
		return 0;
	((struct snapshot *)snap)->next = 0;
	return Process32Next(snap, pe);
}

int CloseToolhelp32Snapshot(void *snap)
{
	free(snap);
	return 1;
}

void *OpenProcess(int access, int inherit, int pid)
{
	int i;

	(void)access;
	(void)inherit;
	init_processes();
	for (i = 0; i < PROCESS_COUNT; i++)
	{
		if (processes[i].running && processes[i].pid == (unsigned int)pid)
			return &processes[i];
	}
	return NULL;
}

int TerminateProcess(void *hProcess, unsigned int exitCode)
{
	struct process *p = hProcess;

	(void)exitCode;
	if (p < processes || p >= processes + PROCESS_COUNT || !p->running)
		return 0;
	p->running = 0;
	return 1;
}

int CloseHandle(void *h)
{
	(void)h;
	return 1;
}

/* ---- Regedit.dll: export and import over Mono's registry store ---- */

/*
 * Mono keeps a key as a folder (its name in lower case) and the key's values in values.xml:
 * <value name="N" type="T">content</value>, or <value name="N" type="T"/> when empty.
 * Export file: a line [HKEY_...\key\sub] per key, then one line per value:
 * "N"=T:content, with N and content as raw XML (escaped as Mono wrote them) and the
 * newlines in content written as &#10; and &#13;.
 */

#define HIVE_COUNT 4

static const struct
{
	const char *name;
	const char *folder;
	int user;
} hives[HIVE_COUNT] =
{
	{ "HKEY_LOCAL_MACHINE", "LocalMachine", 0 },
	{ "HKEY_CLASSES_ROOT", "ClassesRoot", 0 },
	{ "HKEY_CURRENT_USER", "CurrentUser", 1 },
	{ "HKEY_USERS", "Users", 0 }
};

struct value
{
	char *name;
	char *type;
	char *content;
};

struct values
{
	int count;
	struct value *list;
};

static void hive_dir(int hive, char *out, size_t size)
{
	const char *base;

	if (hives[hive].user)
	{
		base = getenv("HOME");
		if (base == NULL && getpwuid(getuid()) != NULL)
			base = getpwuid(getuid())->pw_dir;
		snprintf(out, size, "%s/.mono/registry/%s", base ? base : "", hives[hive].folder);
	}
	else
	{
		base = getenv("MONO_REGISTRY_PATH");
		snprintf(out, size, "%s/%s", base ? base : "/etc/mono/registry", hives[hive].folder);
	}
}

/* "HKEY_X\a\B" -> hive index and the folder "a/b" below it (in lower case); -1 if no hive. */
static int parse_key(const char *key, char *sub, size_t size)
{
	int i;
	size_t len;

	for (i = 0; i < HIVE_COUNT; i++)
	{
		len = strlen(hives[i].name);
		if (strncasecmp(key, hives[i].name, len) == 0 && (key[len] == '\0' || key[len] == '\\'))
		{
			snprintf(sub, size, "%s", key[len] == '\\' ? key + len + 1 : "");
			for (; *sub != '\0'; sub++)
				*sub = *sub == '\\' ? '/' : tolower((unsigned char)*sub);
			return i;
		}
	}
	return -1;
}

static char *read_file(const char *path)
{
	FILE *f = fopen(path, "rb");
	char *text = NULL;
	size_t size = 0;
	size_t n;
	char chunk[4096];

	if (f == NULL)
		return NULL;
	while ((n = fread(chunk, 1, sizeof(chunk), f)) > 0)
	{
		text = realloc(text, size + n + 1);
		memcpy(text + size, chunk, n);
		size += n;
	}
	fclose(f);
	if (text == NULL)
		text = calloc(1, 1);
	text[size] = '\0';
	return text;
}

static char *copy_range(const char *start, const char *end)
{
	char *s = malloc(end - start + 1);

	memcpy(s, start, end - start);
	s[end - start] = '\0';
	return s;
}

static char *attribute(const char *tag, const char *tag_end, const char *name)
{
	char pattern[16];
	const char *p;
	const char *q;

	snprintf(pattern, sizeof(pattern), "%s=\"", name);
	p = strstr(tag, pattern);
	if (p == NULL || p > tag_end)
		return strdup("");
	p += strlen(pattern);
	q = strchr(p, '"');
	return copy_range(p, q != NULL && q < tag_end ? q : tag_end);
}

static void set_value(struct values *v, char *name, char *type, char *content)
{
	int i;

	for (i = 0; i < v->count; i++)
	{
		if (strcmp(v->list[i].name, name) == 0)
		{
			free(v->list[i].name);
			free(v->list[i].type);
			free(v->list[i].content);
			break;
		}
	}
	if (i == v->count)
	{
		v->list = realloc(v->list, (v->count + 1) * sizeof(struct value));
		v->count++;
	}
	v->list[i].name = name;
	v->list[i].type = type;
	v->list[i].content = content;
}

static void free_values(struct values *v)
{
	int i;

	for (i = 0; i < v->count; i++)
	{
		free(v->list[i].name);
		free(v->list[i].type);
		free(v->list[i].content);
	}
	free(v->list);
	v->count = 0;
	v->list = NULL;
}

static void load_values(const char *dir, struct values *v)
{
	char path[PATH_MAX];
	char *text;
	char *next;

	snprintf(path, sizeof(path), "%s/values.xml", dir);
	text = read_file(path);
	if (text == NULL)
		return;
	for (next = strstr(text, "<value"); next != NULL; next = strstr(next, "<value"))
	{
		char *tag = next;
		char *tag_end = strchr(tag, '>');
		char *content;

		if (tag_end == NULL)
			break;
		next = tag_end + 1;
		if (!isspace((unsigned char)tag[6]))
			continue;
		if (tag_end[-1] == '/')
		{
			content = strdup("");
		}
		else
		{
			next = strstr(tag_end, "</value>");
			if (next == NULL)
				break;
			content = copy_range(tag_end + 1, next);
		}
		set_value(v, attribute(tag, tag_end, "name"), attribute(tag, tag_end, "type"), content);
	}
	free(text);
}

static int save_values(const char *dir, const struct values *v)
{
	char path[PATH_MAX];
	FILE *f;
	int i;

	snprintf(path, sizeof(path), "%s/values.xml", dir);
	f = fopen(path, "wb");
	if (f == NULL)
		return 0;
	fprintf(f, "<values>\n");
	for (i = 0; i < v->count; i++)
	{
		fprintf(f, "<value name=\"%s\"\ntype=\"%s\"", v->list[i].name, v->list[i].type);
		if (v->list[i].content[0] == '\0')
			fprintf(f, "/>\n");
		else
			fprintf(f, ">%s</value>\n", v->list[i].content);
	}
	fprintf(f, "</values>\n");
	return fclose(f) == 0;
}

static void make_dirs(char *path)
{
	char *p;

	for (p = path + 1; *p != '\0'; p++)
	{
		if (*p == '/')
		{
			*p = '\0';
			mkdir(path, 0755);
			*p = '/';
		}
	}
	mkdir(path, 0755);
}

static int is_dir(const char *path)
{
	struct stat st;

	return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static void export_key(FILE *out, const char *dir, const char *key)
{
	struct values v = { 0, NULL };
	struct dirent **names;
	char path[PATH_MAX];
	char sub[PATH_MAX];
	const char *c;
	int count;
	int i;

	fprintf(out, "[%s]\n", key);
	load_values(dir, &v);
	for (i = 0; i < v.count; i++)
	{
		fprintf(out, "\"%s\"=%s:", v.list[i].name, v.list[i].type);
		for (c = v.list[i].content; *c != '\0'; c++)
		{
			if (*c == '\n')
				fputs("&#10;", out);
			else if (*c == '\r')
				fputs("&#13;", out);
			else
				fputc(*c, out);
		}
		fputc('\n', out);
	}
	free_values(&v);
	count = scandir(dir, &names, NULL, alphasort);
	for (i = 0; i < count; i++)
	{
		snprintf(path, sizeof(path), "%s/%s", dir, names[i]->d_name);
		if (names[i]->d_name[0] != '.' && is_dir(path))
		{
			snprintf(sub, sizeof(sub), "%s\\%s", key, names[i]->d_name);
			export_key(out, path, sub);
		}
		free(names[i]);
	}
	if (count >= 0)
		free(names);
}

/* Opens a device path (\Micro_SD\...) as this machine's path (/Micro_SD/...). */
static FILE *open_device_file(const char *path, const char *mode)
{
	char local[PATH_MAX];
	size_t i;

	for (i = 0; path[i] != '\0' && i < sizeof(local) - 1; i++)
		local[i] = path[i] == '\\' ? '/' : path[i];
	local[i] = '\0';
	return fopen(local, mode);
}

int _export_regall(const char *subKey, const char *file, progress_func progress)
{
	char sub[PATH_MAX];
	char dir[PATH_MAX];
	char key[PATH_MAX];
	int first = 0;
	int last = HIVE_COUNT - 1;
	int i;
	FILE *out;

	if (subKey != NULL && subKey[0] != '\0')
	{
		first = last = parse_key(subKey, sub, sizeof(sub));
		if (first < 0)
			return 0;
	}
	out = open_device_file(file, "wb");
	if (out == NULL)
		return 0;
	for (i = first; i <= last; i++)
	{
		if (progress != NULL)
			progress((i - first) * 100 / (last - first + 1));
		hive_dir(i, dir, sizeof(dir));
		snprintf(key, sizeof(key), "%s", hives[i].name);
		if (first == last && sub[0] != '\0')
		{
			snprintf(dir + strlen(dir), sizeof(dir) - strlen(dir), "/%s", sub);
			snprintf(key, sizeof(key), "%s", subKey);
		}
		if (is_dir(dir))
			export_key(out, dir, key);
	}
	if (fclose(out) != 0)
		return 0;
	if (progress != NULL)
		progress(100);
	return 1;
}

static void unescape_newlines(char *s)
{
	char *out = s;

	while (*s != '\0')
	{
		if (strncmp(s, "&#10;", 5) == 0)
		{
			*out++ = '\n';
			s += 5;
		}
		else if (strncmp(s, "&#13;", 5) == 0)
		{
			*out++ = '\r';
			s += 5;
		}
		else
		{
			*out++ = *s++;
		}
	}
	*out = '\0';
}

int _import_regNoBuiltIn(const char *file, int clone, int updateOS, progress_func progress)
{
	FILE *in = open_device_file(file, "rb");
	struct values v = { 0, NULL };
	char dir[PATH_MAX] = "";
	char sub[PATH_MAX];
	char *line = NULL;
	size_t capacity = 0;
	ssize_t len;
	long size;
	int percent = -1;
	int changed = 0;
	int hive = -1;

	(void)clone;
	(void)updateOS;
	if (in == NULL)
		return 0;
	fseek(in, 0, SEEK_END);
	size = ftell(in);
	rewind(in);
	while ((len = getline(&line, &capacity, in)) >= 0)
	{
		while (len > 0 && (line[len - 1] == '\n' || line[len - 1] == '\r'))
			line[--len] = '\0';
		if (line[0] == '[' && len > 1 && line[len - 1] == ']')
		{
			if (changed)
				save_values(dir, &v);
			free_values(&v);
			changed = 0;
			line[len - 1] = '\0';
			hive = parse_key(line + 1, sub, sizeof(sub));
			if (hive == 0 && (strcmp(sub, "drivers/builtin") == 0 || strncmp(sub, "drivers/builtin/", 16) == 0))
				hive = -1;
			if (hive >= 0)
			{
				hive_dir(hive, dir, sizeof(dir));
				if (sub[0] != '\0')
					snprintf(dir + strlen(dir), sizeof(dir) - strlen(dir), "/%s", sub);
				make_dirs(dir);
				load_values(dir, &v);
			}
			if (progress != NULL && size > 0 && ftell(in) * 100 / size != percent)
			{
				percent = ftell(in) * 100 / size;
				progress(percent);
			}
		}
		else if (line[0] == '"' && hive >= 0)
		{
			char *name_end = strstr(line + 1, "\"=");
			char *type_end = name_end != NULL ? strchr(name_end + 2, ':') : NULL;

			if (type_end == NULL)
				continue;
			*name_end = '\0';
			*type_end = '\0';
			unescape_newlines(type_end + 1);
			set_value(&v, strdup(line + 1), strdup(name_end + 2), strdup(type_end + 1));
			changed = 1;
		}
	}
	if (changed)
		save_values(dir, &v);
	free_values(&v);
	free(line);
	fclose(in);
	if (progress != NULL)
		progress(100);
	return 1;
}

/* Leaves the key in place: Mono gives key names back in lower case, so the program's guards
   for System, Drivers and Comm never match, and it opens Drivers again after deleting. */
int pac_RegDeleteKey(const char *key)
{
	(void)key;
	return 0;
}

/* ---- XPAC_Utility1.dll: memory ---- */

static unsigned int to_pages(unsigned long long bytes, unsigned int pageSize)
{
	unsigned long long pages = bytes / (pageSize ? pageSize : 1);

	return pages > UINT_MAX ? UINT_MAX : (unsigned int)pages;
}

/* RAM from sysconf, the object store from the root file system; total = RAM + store (as on CE). */
int _pac_get_memory_info(unsigned int *pageSize, unsigned int *totPages, unsigned int *storeUsed,
	unsigned int *ramUsed, unsigned int *storePages)
{
	unsigned long long page = sysconf(_SC_PAGESIZE);
	unsigned long long ram = sysconf(_SC_PHYS_PAGES) * page;
	unsigned long long ram_free = sysconf(_SC_AVPHYS_PAGES) * page;
	unsigned long long store = 0;
	unsigned long long store_free = 0;
	struct statvfs st;

	if (statvfs("/", &st) == 0)
	{
		store = (unsigned long long)st.f_blocks * st.f_frsize;
		store_free = (unsigned long long)st.f_bfree * st.f_frsize;
	}
	*pageSize = (unsigned int)page;
	*totPages = to_pages(ram + store, page);
	*storePages = to_pages(store, page);
	*storeUsed = to_pages(store - store_free, page);
	*ramUsed = to_pages(ram - ram_free, page);
	return 1;
}

int _pac_get_program_info(unsigned int pageSize, unsigned int *ramUsed)
{
	unsigned long long page = sysconf(_SC_PAGESIZE);

	*ramUsed = to_pages((sysconf(_SC_PHYS_PAGES) - sysconf(_SC_AVPHYS_PAGES)) * page, pageSize);
	return 1;
}
