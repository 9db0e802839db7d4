// Stand-in for user32.dll's keyboard layout queries (src/Discord/InputSystem.cs, class Discord.Extern.User32): US English layout.
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* Declared `long GetKeyboardLayoutName(StringBuilder)` without CharSet: an ANSI (byte) buffer of 9 chars. */
EXPORT int64_t GetKeyboardLayoutName(char *pwszKLID)
{
	memcpy(pwszKLID, "00000409", 9);
	return 1;
}

/* Declared `long GetKeyboardLayout(uint)`: language 0x0409 in both halves, as a layout handle. */
EXPORT int64_t GetKeyboardLayout(uint32_t threadId)
{
	(void)threadId;
	return 0x04090409;
}
