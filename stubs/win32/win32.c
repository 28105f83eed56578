/* Stand-in for the two Windows console calls that BackUp.BackUp and BackUp.Online make
 * (kernel32 GetConsoleWindow, user32 ShowWindow). Under Mono the programs' App.config maps
 * both DLLs here: there is no console window to hide, so nothing is done. */
#include <stdint.h>

void *GetConsoleWindow(void) { return 0; }

int32_t ShowWindow(void *hWnd, int32_t nCmdShow) { return 0; }
