/*
 * A stand-in for the Windows API, for machines without Windows: not Windows' own code. It holds
 * only the four calls the library makes (GetVersionEx, GetProductInfo, GetSystemInfo and
 * GetSystemMetrics) and reports a simulated Windows machine, read from WIN_* environment
 * variables at each call (see README.md). An unset number reads 0 and unset text reads empty.
 * stubs/Win32Stub.targets builds it beside the example and the tests.
 */
#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* OSVERSIONINFOEX as the library marshals it on Linux, where CharSet.Auto gives one-byte chars;
   OSVERSIONINFO is the same up to CSDVersion. */
typedef struct
{
  int32_t OSVersionInfoSize, MajorVersion, MinorVersion, BuildNumber, PlatformId;
  char CSDVersion[128];
  int16_t ServicePackMajor, ServicePackMinor;
  uint16_t SuiteMask;
  uint8_t ProductType, Reserved;
} OSVERSIONINFOEX;

typedef struct
{
  uint16_t wProcessorArchitecture, wReserved;
  uint32_t dwPageSize;
  void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
  uintptr_t dwActiveProcessorMask;
  uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
  uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

/* Decimal, or hex after 0x. */
static long Number(const char *name)
{
  const char *text = getenv(name);
  return text ? strtol(text, NULL, strncmp(text, "0x", 2) ? 10 : 16) : 0;
}

int GetVersionEx(OSVERSIONINFOEX *info)
{
  const char *csd = getenv("WIN_CSD");
  int extended = info->OSVersionInfoSize == sizeof *info;

  if ((!extended && info->OSVersionInfoSize != offsetof(OSVERSIONINFOEX, ServicePackMajor)) || !getenv("WIN_MAJOR"))
  {
    errno = EINVAL;
    return 0;
  }
  info->MajorVersion = Number("WIN_MAJOR");
  info->MinorVersion = Number("WIN_MINOR");
  info->BuildNumber = Number("WIN_BUILD");
  info->PlatformId = Number("WIN_PLATFORM");
  strncpy(info->CSDVersion, csd ? csd : "", sizeof info->CSDVersion - 1);
  info->CSDVersion[sizeof info->CSDVersion - 1] = '\0';
  if (extended)
  {
    info->ServicePackMajor = Number("WIN_SP_MAJOR");
    info->ServicePackMinor = Number("WIN_SP_MINOR");
    info->SuiteMask = Number("WIN_SUITE");
    info->ProductType = Number("WIN_PRODUCT_TYPE");
  }
  return 1;
}

int GetProductInfo(int osMajorVersion, int osMinorVersion, int spMajorVersion, int spMinorVersion, int *edition)
{
  if (!getenv("WIN_PRODUCT_INFO"))
    return 0;
  *edition = Number("WIN_PRODUCT_INFO");
  return 1;
}

void GetSystemInfo(SYSTEM_INFO *info)
{
  memset(info, 0, sizeof *info);
  info->wProcessorArchitecture = Number("WIN_ARCH");
}

/* Only index 89 (SM_SERVERR2) is simulated. */
int GetSystemMetrics(int index)
{
  return index == 89 ? Number("WIN_SERVERR2") : 0;
}
