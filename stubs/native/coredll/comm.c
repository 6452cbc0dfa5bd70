/* Stand-in for coredll.dll (Windows CE), the pieces the communication parts use: the
 * debugger output, written to this process's standard error. */
#include <stdio.h>

/* Declared without CharSet, so Mono passes the text as UTF-8. */
void OutputDebugString(const char *text)
{
    if (!text) return;
    fputs(text, stderr);
    fflush(stderr);
}
