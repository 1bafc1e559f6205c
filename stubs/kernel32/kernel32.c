/* Stand-in for the two kernel32 calls that 003's PerformanceCounter makes (not Windows' kernel32):
   the machine's monotonic clock in nanoseconds. Built as libkernel32.so, which Mono finds for
   DllImport("kernel32"). */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec now;
	if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
		return 0;
	*count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
	return 1;
}
