/* Stand-in for Windows' User32.dll under Mono, built into libUser32.so beside XRPC360.exe.
   MessageBoxW prints the caption and the text, then reads the answer from standard input:
   y is Yes (6), n is No (7), anything else or no input is neither (0), as when the box is closed. */
#include <stdio.h>
#include <stdint.h>

static void print_utf16(const uint16_t *text)
{
    for (; *text; text++)
    {
        unsigned c = *text;
        if (c < 0x80)
            putchar(c);
        else if (c < 0x800)
            printf("%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else
            printf("%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
    putchar('\n');
}

int MessageBoxW(void *owner, const uint16_t *text, const uint16_t *caption, unsigned type)
{
    char answer[16] = "";
    print_utf16(caption);
    print_utf16(text);
    printf("[y/n] ");
    fflush(stdout);
    if (!fgets(answer, sizeof answer, stdin))
        return 0;
    return answer[0] == 'y' ? 6 : answer[0] == 'n' ? 7 : 0;
}
