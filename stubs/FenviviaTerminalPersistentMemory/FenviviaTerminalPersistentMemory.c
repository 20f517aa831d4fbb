/*
 * Stand-in for FENVIVIA's FenviviaTerminalPersistentMemory.dll, the driver library of the
 * terminal's persistent-memory device, built as libFenviviaTerminalPersistentMemory.so for Mono.
 * It holds only the odometers, which it reads at initialisation from the text file named by the
 * environment variable FENVIVIA_ODOMETER_FILE: one odometer a line,
 *     device id,device label,odometer id,odometer label,units label (may be empty),value
 * Lines starting with # are comments. Labels are ASCII. RpswDataCollector.exe.config maps the
 * stdcall-decorated names that TerminalPersistentMemory.cs imports onto the plain names below.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define STATUS_SUCCESS                  0
#define STATUS_LIBRARY_NOT_INITIALIZED  1
#define STATUS_INVALID_DEVICE_ID        4
#define STATUS_INVALID_ODOMETER_ID      5
#define STATUS_ID_ARRAY_TOO_SMALL       8
#define STATUS_READ_FILE_FAILED         9

#define MAX_ODOMETERS   256
#define MAX_LABEL       65

typedef struct
{
    unsigned int deviceId;
    char deviceLabel[MAX_LABEL];
    unsigned int odometerId;
    char label[MAX_LABEL];
    char unitsLabel[MAX_LABEL];
    unsigned int value;
} Odometer;

static Odometer odometers[MAX_ODOMETERS];
static unsigned int numOdometers;
static int initialized;

/* Copies the next comma-separated field of *line into field, and moves *line past it. */
static void NextField(char **line, char *field)
{
    size_t length = strcspn(*line, ",\r\n");
    size_t copied = length < MAX_LABEL - 1 ? length : MAX_LABEL - 1;
    memcpy(field, *line, copied);
    field[copied] = '\0';
    *line += length;
    if (**line == ',')
        (*line)++;
}

unsigned int InitializeTerminalPersistentMemoryLibrary(unsigned int reserved)
{
    const char *path = getenv("FENVIVIA_ODOMETER_FILE");
    FILE *file = path != NULL ? fopen(path, "r") : NULL;
    char buffer[512], field[MAX_LABEL];

    (void)reserved;
    if (file == NULL)
        return STATUS_READ_FILE_FAILED;
    numOdometers = 0;
    while (numOdometers < MAX_ODOMETERS && fgets(buffer, sizeof(buffer), file) != NULL)
    {
        Odometer *odometer = &odometers[numOdometers];
        char *line = buffer;
        if (buffer[0] == '#' || strcspn(buffer, "\r\n") == 0)
            continue;
        NextField(&line, field);
        odometer->deviceId = (unsigned int)strtoul(field, NULL, 10);
        NextField(&line, odometer->deviceLabel);
        NextField(&line, field);
        odometer->odometerId = (unsigned int)strtoul(field, NULL, 10);
        NextField(&line, odometer->label);
        NextField(&line, odometer->unitsLabel);
        NextField(&line, field);
        odometer->value = (unsigned int)strtoul(field, NULL, 10);
        numOdometers++;
    }
    fclose(file);
    initialized = 1;
    return STATUS_SUCCESS;
}

void TerminateTerminalPersistentMemoryLibrary(void)
{
    initialized = 0;
    numOdometers = 0;
}

/* Lists the distinct device ids in file order; returns how many there are. */
static unsigned int ListDevices(unsigned int *deviceIds)
{
    unsigned int count = 0, i, j;
    for (i = 0; i < numOdometers; i++)
    {
        for (j = 0; j < i && odometers[j].deviceId != odometers[i].deviceId; j++)
            ;
        if (j == i)
        {
            if (deviceIds != NULL)
                deviceIds[count] = odometers[i].deviceId;
            count++;
        }
    }
    return count;
}

static Odometer *FindDevice(unsigned int deviceId)
{
    unsigned int i;
    for (i = 0; i < numOdometers; i++)
        if (odometers[i].deviceId == deviceId)
            return &odometers[i];
    return NULL;
}

static unsigned int FindOdometer(unsigned int deviceId, unsigned int odometerId, Odometer **found)
{
    unsigned int i;
    if (!initialized)
        return STATUS_LIBRARY_NOT_INITIALIZED;
    if (FindDevice(deviceId) == NULL)
        return STATUS_INVALID_DEVICE_ID;
    for (i = 0; i < numOdometers; i++)
    {
        if (odometers[i].deviceId == deviceId && odometers[i].odometerId == odometerId)
        {
            *found = &odometers[i];
            return STATUS_SUCCESS;
        }
    }
    return STATUS_INVALID_ODOMETER_ID;
}

/* Copies an ASCII label as UTF-16 into a buffer of *length characters; sets *length to its length. */
static void CopyLabel(const char *text, unsigned int *length, unsigned short *label)
{
    unsigned int i, n = (unsigned int)strlen(text);
    if (*length == 0)
        return;
    if (n > *length - 1)
        n = *length - 1;
    for (i = 0; i < n; i++)
        label[i] = (unsigned char)text[i];
    label[n] = 0;
    *length = n;
}

unsigned int GetNumberOfOdometerDevices(unsigned int *numDevices)
{
    if (!initialized)
        return STATUS_LIBRARY_NOT_INITIALIZED;
    *numDevices = ListDevices(NULL);
    return STATUS_SUCCESS;
}

unsigned int GetOdometerDeviceIdentifiers(unsigned int numDeviceIds, unsigned int *deviceIds)
{
    unsigned int all[MAX_ODOMETERS];
    unsigned int count;
    if (!initialized)
        return STATUS_LIBRARY_NOT_INITIALIZED;
    count = ListDevices(all);
    if (numDeviceIds < count)
        return STATUS_ID_ARRAY_TOO_SMALL;
    memcpy(deviceIds, all, count * sizeof(unsigned int));
    return STATUS_SUCCESS;
}

unsigned int GetOdometerDeviceLabel(unsigned int deviceId, unsigned int *deviceLabelLength, unsigned short *deviceLabel)
{
    Odometer *device;
    if (!initialized)
        return STATUS_LIBRARY_NOT_INITIALIZED;
    device = FindDevice(deviceId);
    if (device == NULL)
        return STATUS_INVALID_DEVICE_ID;
    CopyLabel(device->deviceLabel, deviceLabelLength, deviceLabel);
    return STATUS_SUCCESS;
}

unsigned int GetNumberOfOdometers(unsigned int deviceId, unsigned int *count)
{
    unsigned int i;
    if (!initialized)
        return STATUS_LIBRARY_NOT_INITIALIZED;
    if (FindDevice(deviceId) == NULL)
        return STATUS_INVALID_DEVICE_ID;
    *count = 0;
    for (i = 0; i < numOdometers; i++)
        if (odometers[i].deviceId == deviceId)
            (*count)++;
    return STATUS_SUCCESS;
}

unsigned int GetOdometerIdentifiers(unsigned int deviceId, unsigned int numOdometerIds, unsigned int *odometerIds)
{
    unsigned int count, i, n = 0;
    unsigned int status = GetNumberOfOdometers(deviceId, &count);
    if (status != STATUS_SUCCESS)
        return status;
    if (numOdometerIds < count)
        return STATUS_ID_ARRAY_TOO_SMALL;
    for (i = 0; i < numOdometers; i++)
        if (odometers[i].deviceId == deviceId)
            odometerIds[n++] = odometers[i].odometerId;
    return STATUS_SUCCESS;
}

unsigned int GetOdometerLabel(unsigned int deviceId, unsigned int odometerId, unsigned int *labelLength, unsigned short *label)
{
    Odometer *odometer;
    unsigned int status = FindOdometer(deviceId, odometerId, &odometer);
    if (status == STATUS_SUCCESS)
        CopyLabel(odometer->label, labelLength, label);
    return status;
}

unsigned int GetOdometerUnitsLabel(unsigned int deviceId, unsigned int odometerId, unsigned int *labelLength, unsigned short *label)
{
    Odometer *odometer;
    unsigned int status = FindOdometer(deviceId, odometerId, &odometer);
    if (status == STATUS_SUCCESS)
        CopyLabel(odometer->unitsLabel, labelLength, label);
    return status;
}

unsigned int GetOdometerValue(unsigned int deviceId, unsigned int odometerId, unsigned int *value)
{
    Odometer *odometer;
    unsigned int status = FindOdometer(deviceId, odometerId, &odometer);
    if (status == STATUS_SUCCESS)
        *value = odometer->value;
    return status;
}
