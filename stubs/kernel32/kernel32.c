/*
 * Stand-in for the few kernel32 calls that NativeDatabase makes to read a resource out of a DLL
 * (Windows' resource loader, which Linux lacks). Mono resolves kernel32.dll imports inside its own
 * process, so this library serves them when it is preloaded:
 *   gcc -shared -fPIC -o libkernel32.so kernel32.c
 *   LD_PRELOAD=$PWD/libkernel32.so mono Program.exe
 * LoadLibraryEx reads the whole file (as a data file), FindResource walks its PE resource
 * directory, LoadResource points at the resource's bytes. Failures return 0.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

typedef struct {
	unsigned char *data;
	size_t size;
	uint32_t rsrc_rva;   /* RVA of the resource directory */
} module_t;

static uint16_t rd16(const unsigned char *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t rd32(const unsigned char *p) { return (uint32_t)(p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24); }

/* Maps an RVA onto the file through the section table; returns NULL outside the file. */
static unsigned char *rva_ptr(module_t *m, uint32_t rva, uint32_t len)
{
	uint32_t pe = rd32(m->data + 0x3c);
	uint16_t nsect = rd16(m->data + pe + 6);
	uint16_t optsize = rd16(m->data + pe + 20);
	unsigned char *sect = m->data + pe + 24 + optsize;
	for (uint16_t i = 0; i < nsect; i++, sect += 40) {
		uint32_t vsize = rd32(sect + 8), va = rd32(sect + 12);
		uint32_t rawsize = rd32(sect + 16), raw = rd32(sect + 20);
		if (vsize < rawsize) vsize = rawsize;
		if (rva >= va && rva - va < vsize) {
			uint64_t off = (uint64_t)raw + (rva - va);
			if (off + len > m->size) return NULL;
			return m->data + off;
		}
	}
	return NULL;
}

void *LoadLibraryEx(const char *fileName, void *hFile, uint32_t flags)
{
	(void)hFile; (void)flags;
	FILE *f = fopen(fileName, "rb");
	if (!f) return 0;
	module_t *m = calloc(1, sizeof *m);
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	fseek(f, 0, SEEK_SET);
	m->data = malloc(size > 0 ? size : 1);
	m->size = size > 0 && fread(m->data, 1, size, f) == (size_t)size ? (size_t)size : 0;
	fclose(f);
	if (m->size < 0x40 || m->data[0] != 'M' || m->data[1] != 'Z') goto fail;
	uint32_t pe = rd32(m->data + 0x3c);
	if ((uint64_t)pe + 24 > m->size || memcmp(m->data + pe, "PE\0\0", 4)) goto fail;
	unsigned char *opt = m->data + pe + 24;
	/* PE32 keeps its data directories at 96, PE32+ at 112; the resource one is the third. */
	uint32_t dirs = rd16(opt) == 0x20b ? 112 : 96;
	if ((uint64_t)pe + 24 + dirs + 24 > m->size) goto fail;
	m->rsrc_rva = rd32(opt + dirs + 16);
	return m;
fail:
	free(m->data);
	free(m);
	return 0;
}

int FreeLibrary(void *hModule)
{
	module_t *m = hModule;
	if (!m) return 0;
	free(m->data);
	free(m);
	return 1;
}

/* Finds the entry of a directory by name (without regard to case), or its first entry. */
static unsigned char *find_entry(module_t *m, uint32_t dir_off, const char *name)
{
	unsigned char *dir = rva_ptr(m, m->rsrc_rva + dir_off, 16);
	if (!dir) return NULL;
	uint32_t count = rd16(dir + 12) + rd16(dir + 14);
	for (uint32_t i = 0; i < count; i++) {
		unsigned char *e = rva_ptr(m, m->rsrc_rva + dir_off + 16 + i * 8, 8);
		if (!e) return NULL;
		if (!name) return e;
		uint32_t id = rd32(e);
		if (!(id & 0x80000000u)) continue;
		unsigned char *s = rva_ptr(m, m->rsrc_rva + (id & 0x7fffffffu), 2);
		if (!s) continue;
		uint16_t len = rd16(s);
		if (strlen(name) != len || !(s = rva_ptr(m, m->rsrc_rva + (id & 0x7fffffffu) + 2, len * 2u))) continue;
		uint16_t k = 0;
		while (k < len && rd16(s + k * 2) < 128 && toupper(rd16(s + k * 2)) == toupper((unsigned char)name[k])) k++;
		if (k == len) return e;
	}
	return NULL;
}

/* The type by name, then the name, then the first language; gives the resource's data entry. */
void *FindResource(void *hModule, const char *name, const char *type)
{
	module_t *m = hModule;
	if (!m || !m->rsrc_rva || !name || !type) return 0;
	const char *path[3] = { type, name, NULL };
	uint32_t off = 0;
	for (int level = 0; level < 3; level++) {
		unsigned char *e = find_entry(m, off, path[level]);
		if (!e) return 0;
		uint32_t next = rd32(e + 4);
		if ((level < 2) != ((next & 0x80000000u) != 0)) return 0;
		off = next & 0x7fffffffu;
	}
	return rva_ptr(m, m->rsrc_rva + off, 16);
}

uint32_t SizeofResource(void *hModule, void *hResInfo)
{
	return hModule && hResInfo ? rd32((unsigned char *)hResInfo + 4) : 0;
}

void *LoadResource(void *hModule, void *hResInfo)
{
	if (!hModule || !hResInfo) return 0;
	unsigned char *e = hResInfo;
	return rva_ptr(hModule, rd32(e), rd32(e + 4));
}
