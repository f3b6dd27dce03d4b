/* Stand-in for the three user32.dll calls of XFrame.Win.Util.Win32Api, which Mono lacks.
   It keeps each window's style words in a small table; SetWindowPos has nothing to redraw. */
#include <stdint.h>

#define SLOTS 256
static struct { intptr_t hwnd; int index; int value; } table[SLOTS];
static int used;

static int *slot(intptr_t hwnd, int index, int create)
{
    for (int i = 0; i < used; i++)
        if (table[i].hwnd == hwnd && table[i].index == index)
            return &table[i].value;
    if (!create || used == SLOTS)
        return 0;
    table[used].hwnd = hwnd;
    table[used].index = index;
    table[used].value = 0;
    return &table[used++].value;
}

int GetWindowLong(intptr_t hwnd, int index)
{
    int *value = slot(hwnd, index, 0);
    return value ? *value : 0;
}

int SetWindowLong(intptr_t hwnd, int index, int newValue)
{
    int *value = slot(hwnd, index, 1);
    int old = 0;
    if (value) {
        old = *value;
        *value = newValue;
    }
    return old;
}

int SetWindowPos(intptr_t hwnd, intptr_t after, int x, int y, int cx, int cy, unsigned flags)
{
    return hwnd != 0;
}
