/*
 * Stand-in for the vendor's native License.dll, which can't be had. It holds no licence: every
 * query answers false and leaves an empty string, and the lock type is 0. Entry points as
 * LicenseInterface imports them: Cdecl, UTF-16 strings.
 */
#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT
#endif

typedef unsigned short utf16;

/* Lock type of a licence file. */
EXPORT int C(const utf16 *licensePath)
{
    (void)licensePath;
    return 0;
}

/* InitLicensing: no licensing to start. */
EXPORT int J(const utf16 *regSection, const utf16 *appRegSection)
{
    (void)regSection;
    (void)appRegSection;
    return 0;
}

static int NoValue(utf16 *buffer)
{
    buffer[0] = 0;
    return 0;
}

/* Licence path. */
EXPORT int K(utf16 *licensePath)
{
    return NoValue(licensePath);
}

/* Company name. */
EXPORT int X(utf16 *companyName)
{
    return NoValue(companyName);
}

/* User name. */
EXPORT int Y(utf16 *userName)
{
    return NoValue(userName);
}
