/* Stand-in for LFFAVU.dll, the validator of licence and resource lines (025
 * ResourceFileManagerClass). The real validator checks each line's signature against a key that
 * is not here, so this stand-in cannot tell a genuine line from a forged one: it accepts NO line.
 * VLL returns 0 (line invalid) for every input; the licence and resource checks therefore stay
 * in force and nothing is licensed. */
#include <stdint.h>

int VLL(const uint16_t *line)
{
    (void)line;
    return 0;
}
