/* Stand-in for the device's coredll.dll, with only what DorleTra calls.
   The backlight's power state comes from the environment variable BKL1_POWER (0 to 4 for D0 to D4; unset: D0). */
#include <stdio.h>
#include <stdlib.h>

int GetDevicePower(const char *device, int flags, int *state)
{
	const char *power = getenv("BKL1_POWER");
	*state = power ? atoi(power) : 0;
	return 0;
}

int ShowWindow(void *window, int command)
{
	fprintf(stderr, "coredll: ShowWindow(window %p, command %d)\n", window, command);
	return 1;
}
