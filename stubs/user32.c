/* Stand-in for user32's SystemParametersInfo, for running under Mono on Linux, where there is
 * no Windows desktop. It only keeps the wallpaper path: action 0x14 (SPI_SETDESKWALLPAPER)
 * stores the path it is given, 0x73 (SPI_GETDESKWALLPAPER) copies it back into the caller's
 * buffer, at most uParam characters. Mono passes strings as UTF-8, so char is enough.
 * Build: gcc -shared -fPIC -o stubs/libuser32.so stubs/user32.c */
#include <string.h>

static char current_wallpaper[4096];

int SystemParametersInfo(int uAction, int uParam, char *pvParam, int fWinIni)
{
    (void)fWinIni;
    if (uAction == 0x14) {
        strncpy(current_wallpaper, pvParam ? pvParam : "", sizeof current_wallpaper - 1);
    } else if (uAction == 0x73 && pvParam && uParam > 0) {
        strncpy(pvParam, current_wallpaper, uParam - 1);
        pvParam[uParam - 1] = '\0';
    }
    return 1;
}
