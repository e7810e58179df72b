/*
 * Stand-in for ShowSelectKey of the v60 registrar (Shell_PwdSM2.dll), a vendor's key dialog.
 * It shows nothing: the chosen key comes from the environment variable SHELL_PWDSM2_KEY.
 * Unset, the dialog counts as cancelled. Built as libShell_PwdSM2.so, which Mono loads for
 * DllImport("Shell_PwdSM2.dll").
 */
#include <stdlib.h>
#include <string.h>

int ShowSelectKey(void *owner, unsigned *value1, unsigned *value2, char *buffer1,
                  char *key_buffer, char *buffer3, char *buffer4, char *buffer5)
{
    const char *key = getenv("SHELL_PWDSM2_KEY");
    if (!key)
        return 0;
    strncpy(key_buffer, key, 259);
    key_buffer[259] = '\0';
    return 1;
}
