/*
 * Stand-in for Windows' MIDI output (winmm.dll), used by the tests only.
 * It sounds nothing: each call that MidiOut makes is written as a line to
 * winmm.log in the working directory, with the handle and the message word.
 */
#include <stdint.h>
#include <stdio.h>

static int32_t next_handle = 1;

static void log_line(const char *call, int32_t handle, uint32_t message)
{
	FILE *log = fopen("winmm.log", "a");
	if (log == NULL)
		return;
	fprintf(log, "%s %d 0x%X\n", call, handle, message);
	fclose(log);
}

int32_t midiOutOpen(int32_t *handle, int32_t device_id, void *proc, int32_t instance, int32_t flags)
{
	*handle = next_handle++;
	log_line("midiOutOpen", *handle, (uint32_t)device_id);
	return 0;
}

int32_t midiOutShortMsg(int32_t handle, uint32_t message)
{
	log_line("midiOutShortMsg", handle, message);
	return 0;
}

int32_t midiOutReset(int32_t handle)
{
	log_line("midiOutReset", handle, 0);
	return 0;
}

int32_t midiOutClose(int32_t handle)
{
	log_line("midiOutClose", handle, 0);
	return 0;
}
