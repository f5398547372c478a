/* STAND-IN for the Windows kernel32 entries the code calls (see the README): library loading over
 * dlopen/dlsym and the INI profile functions. Mono maps Kernel32.dll here through the
 * TorlalorServiceEngineering assembly's dll.config. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* "C:\Windows\System32\NAME.dll" (or any path ending in NAME.dll) loads libNAME.so beside this library. */
void *LoadLibrary(const char *fileName)
{
    Dl_info self;
    char path[4096], name[256];
    const char *base = fileName, *p;
    for (p = fileName; *p; p++)
        if (*p == '\\' || *p == '/')
            base = p + 1;
    snprintf(name, sizeof name, "%s", base);
    char *dot = strrchr(name, '.');
    if (dot && strcasecmp(dot, ".dll") == 0)
        *dot = 0;
    if (!dladdr((void *)LoadLibrary, &self))
        return NULL;
    snprintf(path, sizeof path, "%s", self.dli_fname);
    char *slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, sizeof path - (slash ? (size_t)(slash + 1 - path) : 0), "lib%s.so", name);
    return dlopen(path, RTLD_NOW | RTLD_NODELETE);
}

void *GetProcAddress(void *libHandle, const char *procName)
{
    return libHandle ? dlsym(libHandle, procName) : NULL;
}

int FreeLibrary(void *libHandle)
{
    return libHandle && dlclose(libHandle) == 0;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = 0;
    return s;
}

/* Finds key in section of the file; copies the value into value (size n). Returns 1 when found. */
static int find_value(const char *section, const char *key, const char *fileName, char *value, size_t n)
{
    char path[4096], line[4096];
    int inSection = 0, found = 0;
    size_t i;
    FILE *file;
    snprintf(path, sizeof path, "%s", fileName);
    for (i = 0; path[i]; i++)
        if (path[i] == '\\')
            path[i] = '/';
    if (!(file = fopen(path, "r")))
        return 0;
    while (!found && fgets(line, sizeof line, file))
    {
        char *s = trim(line), *eq;
        if (*s == ';' || *s == '#')
            continue;
        if (*s == '[')
        {
            char *close = strchr(s, ']');
            if (close)
                *close = 0;
            inSection = strcasecmp(trim(s + 1), section) == 0;
        }
        else if (inSection && (eq = strchr(s, '=')))
        {
            *eq = 0;
            if (strcasecmp(trim(s), key) == 0)
            {
                snprintf(value, n, "%s", trim(eq + 1));
                found = 1;
            }
        }
    }
    fclose(file);
    return found;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *defaultVal,
                                     char *outBuffer, int outBufferSize, const char *fileName)
{
    char value[4096];
    if (outBufferSize <= 0)
        return 0;
    if (!section || !key || !find_value(section, key, fileName, value, sizeof value))
        snprintf(value, sizeof value, "%s", defaultVal ? defaultVal : "");
    snprintf(outBuffer, (size_t)outBufferSize, "%s", value);
    return (unsigned int)strlen(outBuffer);
}

unsigned int GetPrivateProfileInt(const char *section, const char *key, unsigned int defaultVal, const char *fileName)
{
    char value[4096];
    if (!find_value(section, key, fileName, value, sizeof value))
        return defaultVal;
    return (unsigned int)strtol(value, NULL, 10);
}
