/* Stand-in for the two INI functions of Windows' kernel32 that drasaNiaIni calls through
 * DllImport("kernel32"); built as libkernel32.so, which Mono loads in its place.
 * Sections and keys match without regard to case, values are trimmed of blanks, and a
 * backslash in the file's path is taken as a separator, as in the game's Windows paths. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static char *read_file(const char *path)
{
    char *file_name = unix_path(path), *text = NULL;
    FILE *f = fopen(file_name, "rb");
    free(file_name);
    if (f) {
        long n;
        fseek(f, 0, SEEK_END);
        n = ftell(f);
        fseek(f, 0, SEEK_SET);
        text = calloc(n + 1, 1);
        if (fread(text, 1, n, f) != (size_t)n)
            text[0] = 0;
        fclose(f);
    }
    return text;
}

/* Trims blanks from both ends of [*start, *end). */
static void trim(const char **start, const char **end)
{
    while (*start < *end && isspace((unsigned char)**start))
        (*start)++;
    while (*end > *start && isspace((unsigned char)(*end)[-1]))
        (*end)--;
}

static int same(const char *start, const char *end, const char *name)
{
    return (size_t)(end - start) == strlen(name) && strncasecmp(start, name, end - start) == 0;
}

/* Walks the lines of text. For the section's own lines it sets *section_end past the section's
 * last line; where the key stands in the section it returns that line's start and sets *value,
 * *value_end and *line_end. */
static const char *find(const char *text, const char *section, const char *key, const char **section_end,
                        const char **value, const char **value_end, const char **line_end)
{
    const char *line = text;
    int in_section = 0;
    *section_end = NULL;
    while (*line) {
        const char *eol = strchr(line, '\n'), *s = line, *e;
        const char *next = eol ? eol + 1 : line + strlen(line);
        e = eol ? eol : next;
        trim(&s, &e);
        if (s < e && *s == '[') {
            const char *close = memchr(s, ']', e - s);
            const char *ns = s + 1, *ne = close ? close : e;
            trim(&ns, &ne);
            in_section = same(ns, ne, section);
        } else if (in_section) {
            const char *eq = memchr(s, '=', e - s);
            if (eq) {
                const char *ks = s, *ke = eq, *vs = eq + 1, *ve = e;
                trim(&ks, &ke);
                trim(&vs, &ve);
                if (same(ks, ke, key)) {
                    *value = vs;
                    *value_end = ve;
                    *line_end = next;
                    return line;
                }
            }
        }
        if (in_section)
            *section_end = next;
        line = next;
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                            const char *path)
{
    char *text = read_file(path);
    const char *section_end, *value = def, *value_end = def + strlen(def), *line_end;
    int n;
    if (size <= 0)
        return 0;
    if (text)
        find(text, section, key, &section_end, &value, &value_end, &line_end);
    if (value == def)
        trim(&value, &value_end);
    n = value_end - value;
    if (n > size - 1)
        n = size - 1;
    memcpy(ret, value, n);
    ret[n] = 0;
    free(text);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char *text = read_file(path), *file_name = unix_path(path);
    const char *section_end, *value, *value_end, *line_end, *line;
    FILE *f;
    if (!text)
        text = calloc(1, 1);
    line = find(text, section, key, &section_end, &value, &value_end, &line_end);
    f = fopen(file_name, "wb");
    free(file_name);
    if (!f) {
        free(text);
        return 0;
    }
    if (line) {
        /* replace the key's line */
        fwrite(text, 1, line - text, f);
        fprintf(f, "%s=%s\n", key, val);
        fputs(line_end, f);
    } else if (section_end) {
        /* add the key after the section's last line */
        fwrite(text, 1, section_end - text, f);
        if (section_end > text && section_end[-1] != '\n')
            fputs("\n", f);
        fprintf(f, "%s=%s\n", key, val);
        fputs(section_end, f);
    } else {
        /* add the section at the end */
        fputs(text, f);
        if (*text && text[strlen(text) - 1] != '\n')
            fputs("\n", f);
        fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    }
    fclose(f);
    free(text);
    return 1;
}
