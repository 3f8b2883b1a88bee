/* Stand-in for Windows' user32.dll, with only the two members the program calls.
 * A window is a file named by its title in $USER32_WINDOWS (default /tmp/user32);
 * each message sent to it is appended to it as one line. */
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int FindWindow(const char *lpClassName, const char *lpWindowName)
{
    const char *folder = getenv("USER32_WINDOWS");
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", folder ? folder : "/tmp/user32", lpWindowName);
    int fd = open(path, O_WRONLY | O_APPEND);
    return fd < 0 ? 0 : fd;
}

int SendMessage(int hWnd, int Msg, int wParam, intptr_t lParam)
{
    char line[65536];
    int n;
    if (Msg == 0x4A)
    {
        const int32_t *copydata = (const int32_t *)lParam;
        const unsigned char *bytes = (const unsigned char *)(intptr_t)copydata[2];
        n = snprintf(line, sizeof line, "%d %d %d", Msg, wParam, copydata[0]);
        for (int i = 0; i < copydata[1] && n < (int)sizeof line - 4; i++)
        {
            n += snprintf(line + n, sizeof line - n, " %02x", bytes[i]);
        }
    }
    else
    {
        n = snprintf(line, sizeof line, "%d %d %ld", Msg, wParam, (long)lParam);
    }
    line[n++] = '\n';
    return write(hWnd, line, n) == n;
}
