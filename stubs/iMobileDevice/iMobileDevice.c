/*
 * Stand-in for the Mac's native iMobileDevice library, of which the program calls one function:
 * GetSystemMetrics, the Windows call it carried, asked only whether the system uses a double-byte
 * character set (SM_DBCSENABLED), which decides the order of a contact's names. Here that is the
 * user's locale: Chinese, Japanese or Korean. Built by MobileTrans.csproj with gcc; the program's
 * config (App.config) maps the library's name onto it.
 */
#include <stdlib.h>
#include <string.h>

#define SM_DBCSENABLED 42

static const char *locale(void)
{
	const char *names[] = { "LC_ALL", "LC_CTYPE", "LANG" };
	for (size_t i = 0; i < sizeof names / sizeof names[0]; i++) {
		const char *value = getenv(names[i]);
		if (value && *value)
			return value;
	}
	return "";
}

int GetSystemMetrics(int index)
{
	const char *lang = locale();
	if (index != SM_DBCSENABLED)
		return 0;
	return strncmp(lang, "zh", 2) == 0 || strncmp(lang, "ja", 2) == 0 || strncmp(lang, "ko", 2) == 0;
}
