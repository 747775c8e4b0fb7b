/* Stand-in for Windows' user32 PostMessage, which is not on these machines: it prints one line
   per call, the window handle and the message id, and reports the message as posted. Built to
   libuser32.so, which Mono loads for [DllImport("user32.dll")]. */
#include <stdint.h>
#include <stdio.h>

int PostMessage(intptr_t hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    printf("PostMessage %ld %u\n", (long)hWnd, msg);
    fflush(stdout);
    return 1;
}
