/*
 * Stand-in for hc_icrf32.dll, the card reader's driver, which can't be had here.
 * It holds the reader's EEPROM in memory, blank (0xFF) at first and kept across
 * hc_exit and hc_init, and has only the functions that torveVio calls.
 */
#include <stdint.h>
#include <string.h>

#ifndef _WIN32
#define __stdcall
#endif

#define DEVICE_HANDLE 1
#define EEPROM_SIZE 256

static int device_open;
static int eeprom_ready;
static unsigned char eeprom[EEPROM_SIZE];

static int is_open(intptr_t icdev)
{
    return device_open && icdev == DEVICE_HANDLE;
}

static int in_eeprom(short offset, short len)
{
    return offset >= 0 && len >= 0 && offset + len <= EEPROM_SIZE;
}

intptr_t __stdcall hc_init(short port, unsigned int baud)
{
    (void)port;
    (void)baud;
    if (!eeprom_ready)
    {
        memset(eeprom, 0xFF, sizeof eeprom);
        eeprom_ready = 1;
    }
    device_open = 1;
    return DEVICE_HANDLE;
}

short __stdcall hc_exit(intptr_t icdev)
{
    if (!is_open(icdev))
        return 1;
    device_open = 0;
    return 0;
}

short __stdcall srd_ver(intptr_t icdev, short len, unsigned char *data_buffer)
{
    if (!is_open(icdev) || len < 0)
        return 1;
    strncpy((char *)data_buffer, "Reader stand-in", (size_t)len);
    return 0;
}

short __stdcall dv_beep(intptr_t icdev, short time)
{
    (void)time;
    return is_open(icdev) ? 0 : 1;
}

short __stdcall swr_eeprom(intptr_t icdev, short offset, short len, unsigned char *data_buffer)
{
    if (!is_open(icdev) || !in_eeprom(offset, len))
        return 1;
    memcpy(eeprom + offset, data_buffer, (size_t)len);
    return 0;
}

short __stdcall srd_eeprom(intptr_t icdev, short offset, short len, unsigned char *data_buffer)
{
    if (!is_open(icdev) || !in_eeprom(offset, len))
        return 1;
    memcpy(data_buffer, eeprom + offset, (size_t)len);
    return 0;
}
