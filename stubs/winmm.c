/*
 * Stand-in for Windows' MIDI output (winmm.dll), used by the tests only.
 * It sounds nothing: each call that MidiOut makes is written as a line to
 * winmm.log in the working directory, with the handle and the message word.
 */
#include <inttypes.h>
#include <stdint.h>
#include <stdio.h>

#define MMSYSERR_ALLOCATED 4
#define MMSYSERR_INVALHANDLE 5

/* As in Windows, a handle is pointer-sized: here the address of one of these slots. */
static char devices[16];
static int opened = 0;

static void log_line(const char *call, intptr_t handle, uint32_t message)
{
	FILE *log = fopen("winmm.log", "a");
	if (log == NULL)
		return;
	fprintf(log, "%s %" PRIdPTR " 0x%X\n", call, handle, message);
	fclose(log);
}

static int32_t check(intptr_t handle)
{
	int i;
	for (i = 0; i < opened; i++)
		if (handle == (intptr_t)&devices[i])
			return 0;
	return MMSYSERR_INVALHANDLE;
}

int32_t midiOutOpen(intptr_t *handle, int32_t device_id, void *proc, intptr_t instance, int32_t flags)
{
	if (opened == (int)sizeof devices)
		return MMSYSERR_ALLOCATED;
	*handle = (intptr_t)&devices[opened++];
	log_line("midiOutOpen", *handle, (uint32_t)device_id);
	return 0;
}

int32_t midiOutShortMsg(intptr_t handle, uint32_t message)
{
	log_line("midiOutShortMsg", handle, message);
	return check(handle);
}

int32_t midiOutReset(intptr_t handle)
{
	log_line("midiOutReset", handle, 0);
	return check(handle);
}

int32_t midiOutClose(intptr_t handle)
{
	log_line("midiOutClose", handle, 0);
	return check(handle);
}
