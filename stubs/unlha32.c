/* Stand-in for the Windows library UNLHA32.DLL, which can't be had here. It exports the four
   functions that LHA32 calls and hands the packing and extracting on to Debian's jlha
   (package jlha-utils). Build: gcc -shared -fPIC -o stubs/libunlha32.so stubs/unlha32.c */
#include <glob.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

static int running;

unsigned short UnlhaGetVersion(void)
{
    return 100;
}

int UnlhaGetRunning(void)
{
    return running;
}

/* An LHA archive begins with a header whose method id, such as -lh5-, stands at bytes 2 to 6. */
int UnlhaCheckArchive(const char *szFileName, int iMode)
{
    unsigned char head[7];
    FILE *file = fopen(szFileName, "rb");
    size_t count;
    if (!file)
        return 0;
    count = fread(head, 1, sizeof head, file);
    fclose(file);
    return count == sizeof head && head[2] == '-' && head[3] == 'l' && head[6] == '-';
}

/* Runs argv without a shell and returns 0 only when it exits with 0. */
static int run(char **argv)
{
    int status;
    pid_t pid = fork();
    if (pid == 0) {
        execvp(argv[0], argv);
        _exit(127);
    }
    return pid < 0 || waitpid(pid, &status, 0) < 0 || !WIFEXITED(status) || WEXITSTATUS(status) != 0;
}

/* Splits line on spaces into buf; double quotes keep a token whole and every backslash is a path
   separator. Switches (tokens that begin with '-') are left out. Returns the count of tokens. */
static int split(const char *line, char *buf, char **tok)
{
    int count = 0, quoted;
    while (*line) {
        if (*line == ' ') {
            line++;
            continue;
        }
        tok[count] = buf;
        for (quoted = 0; *line && (quoted || *line != ' '); line++) {
            if (*line == '"')
                quoted = !quoted;
            else
                *buf++ = *line == '\\' ? '/' : *line;
        }
        *buf++ = '\0';
        if (*tok[count] != '-')
            count++;
    }
    return count;
}

/* Takes "a <archive> <files...>" or "x <archive> <folder> *". */
int Unlha(int hwnd, const char *szCmdLine, char *szOutput, int dwSize)
{
    size_t length = strlen(szCmdLine);
    char *buf = malloc(length + 1), **tok = malloc((length + 1) * sizeof *tok), **argv;
    int count = split(szCmdLine, buf, tok), result = 1, i;
    glob_t found = {0};
    running = 1;
    if (count >= 3 && strcmp(tok[0], "x") == 0) {
        char *option = malloc(strlen(tok[2]) + 6);
        sprintf(option, "xqfw=%s", tok[2]);
        result = run((char *[]){"jlha", option, tok[1], NULL});
        free(option);
    } else if (count >= 3 && strcmp(tok[0], "a") == 0) {
        /* Each file token may be a pattern, and one that matches nothing is a failure. */
        for (i = 2; i < count && glob(tok[i], i > 2 ? GLOB_APPEND : 0, NULL, &found) == 0; i++)
            ;
        if (i == count) {
            argv = malloc((found.gl_pathc + 4) * sizeof *argv);
            argv[0] = "jlha";
            argv[1] = "aq";
            argv[2] = tok[1];
            memcpy(argv + 3, found.gl_pathv, found.gl_pathc * sizeof *argv);
            argv[found.gl_pathc + 3] = NULL;
            result = run(argv);
            free(argv);
        }
        globfree(&found);
    }
    running = 0;
    free(tok);
    free(buf);
    return result;
}
