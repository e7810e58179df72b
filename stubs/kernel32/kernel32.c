/*
 * Stand-in for the two profile calls of Windows' kernel32 that IniFile makes:
 * GetPrivateProfileString and WritePrivateProfileString, reading and writing real INI files.
 * Sections and keys match without regard to case; a backslash in the path is read as '/'.
 * Built as libkernel32.so, which Mono loads for DllImport("kernel32").
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *unix_path(const char *path)
{
    char *copy = strdup(path);
    for (char *p = copy; *p; p++)
        if (*p == '\\')
            *p = '/';
    return copy;
}

/* Reads the whole file; NULL when it can't be opened. */
static char *read_file(const char *path)
{
    char *name = unix_path(path);
    FILE *file = fopen(name, "rb");
    free(name);
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    long length = ftell(file);
    fseek(file, 0, SEEK_SET);
    char *text = malloc(length + 1);
    size_t got = fread(text, 1, length, file);
    text[got] = '\0';
    fclose(file);
    return text;
}

/* Bounds of the line's trimmed text, without its line ending. */
static void trim(const char *line, const char *end, const char **from, const char **to)
{
    while (line < end && isspace((unsigned char)*line))
        line++;
    while (end > line && isspace((unsigned char)end[-1]))
        end--;
    *from = line;
    *to = end;
}

static int same(const char *from, const char *to, const char *name)
{
    size_t length = strlen(name);
    return (size_t)(to - from) == length && strncasecmp(from, name, length) == 0;
}

/* Whether [from, to) is a header; *matches tells whether it names section. */
static int is_header(const char *from, const char *to, const char *section, int *matches)
{
    if (to - from < 2 || *from != '[' || to[-1] != ']')
        return 0;
    const char *name_from, *name_to;
    trim(from + 1, to - 1, &name_from, &name_to);
    *matches = same(name_from, name_to, section);
    return 1;
}

/* Finds key's line in section: its start and end, and where its value starts. Without the key,
 * *insert_at is where it would go: after the section's last non-blank line, or NULL without the
 * section. */
static int find_key(const char *text, const char *section, const char *key,
                    const char **line_start, const char **line_end, const char **value,
                    const char **insert_at)
{
    int in_section = 0;
    *insert_at = NULL;
    for (const char *line = text; *line;)
    {
        const char *end = strchr(line, '\n');
        if (!end)
            end = line + strlen(line);
        const char *next = *end ? end + 1 : end;
        const char *from, *to;
        int matches;
        trim(line, end, &from, &to);
        if (is_header(from, to, section, &matches))
        {
            if (in_section && !matches)
                return 0;
            in_section = matches;
            if (matches)
                *insert_at = next;
        }
        else if (in_section && from < to)
        {
            *insert_at = next;
            const char *equals = memchr(from, '=', to - from);
            if (*from != ';' && equals)
            {
                const char *key_from, *key_to;
                trim(from, equals, &key_from, &key_to);
                if (same(key_from, key_to, key))
                {
                    *line_start = line;
                    *line_end = end;
                    *value = equals + 1;
                    return 1;
                }
            }
        }
        line = next;
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *default_value,
                            char *result, int size, const char *path)
{
    if (size <= 0)
        return 0;
    char *text = read_file(path);
    const char *from = default_value ? default_value : "";
    const char *to = from + strlen(from);
    const char *line_start, *line_end, *value, *insert_at;
    if (text && find_key(text, section, key, &line_start, &line_end, &value, &insert_at))
        trim(value, line_end, &from, &to);
    int count = (int)(to - from);
    if (count > size - 1)
        count = size - 1;
    memcpy(result, from, count);
    result[count] = '\0';
    free(text);
    return count;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *path)
{
    if (!section || !key || !value)
        return 0;
    char *text = read_file(path);
    if (!text)
        text = strdup("");
    char *name = unix_path(path);
    FILE *file = fopen(name, "wb");
    free(name);
    if (!file)
    {
        free(text);
        return 0;
    }
    const char *line_start, *line_end, *old_value, *insert_at;
    if (find_key(text, section, key, &line_start, &line_end, &old_value, &insert_at))
    {
        /* Replaces the value, keeping the line's ending. */
        const char *ending = line_end;
        if (ending > line_start && ending[-1] == '\r')
            ending--;
        fwrite(text, 1, line_start - text, file);
        fprintf(file, "%s=%s", key, value);
        fputs(ending, file);
    }
    else
    {
        /* Adds the key at the end of its section, or a new section at the end of the file. */
        const char *rest = insert_at ? insert_at : text + strlen(text);
        fwrite(text, 1, rest - text, file);
        if (rest > text && rest[-1] != '\n')
            fputc('\n', file);
        if (!insert_at)
            fprintf(file, "[%s]\n", section);
        fprintf(file, "%s=%s\n", key, value);
        fputs(rest, file);
    }
    fclose(file);
    free(text);
    return 1;
}
