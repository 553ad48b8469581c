/* Stand-in for Windows Mobile provisioning (aygshell DMProcessConfigXML): the document is
 * accepted and recorded in DEVICE_DIR/provisioning.log (and on standard error), not applied, and
 * answered as the device answers a processed document: with the document itself, in memory that
 * the caller frees with LocalFree. */
#include "kernel.h"

#include <errno.h>
#include <stdlib.h>
#include <string.h>

#define E_INVALIDARG 0x80070057u

unsigned DMProcessConfigXML(const uint16_t *xml, unsigned flags, uint16_t **result)
{
    if (!xml || !result) {
        errno = (int)E_INVALIDARG;
        return E_INVALIDARG;
    }
    char *text = utf16_to_utf8(xml);
    device_record("provisioning.log", "DMProcessConfigXML(flags %u): %s", flags, text);
    free(text);
    size_t n = 0;
    while (xml[n])
        n++;
    *result = malloc((n + 1) * sizeof *xml);
    memcpy(*result, xml, (n + 1) * sizeof *xml);
    errno = 0;
    return 0;
}
