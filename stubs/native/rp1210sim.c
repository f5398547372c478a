/* STAND-IN for an RP1210 adapter and the vehicle's J1708 ECUs (vendor driver RP1210SIM.dll, built as
 * libRP1210SIM.so; see the README). The ECUs come from %windir%\vehicle.ini, read at each connect:
 * they answer PID requests (243 component id, 194 faults, 190 engine speed, 84 road speed, 44 lamps)
 * and the clear request (PID 195, acknowledged by PID 196), and broadcast 84 and 190 every 100 ms,
 * 44 and 194 every second. Received records are a 4-byte big-endian timestamp, the MID, the data. */
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <time.h>
#include <unistd.h>

#define MAX_CLIENTS 128
#define MAX_ECUS 32
#define MAX_FAULTS 64

enum { ERR_INVALID_CLIENT_ID = 129, ERR_INVALID_PROTOCOL = 136, ERR_HARDWARE_NOT_RESPONDING = 142,
       ERR_INVALID_COMMAND = 144, ERR_CLIENT_DISCONNECTED = 148, ERR_CLIENT_AREA_FULL = 131 };
enum { PROTOCOL_J1708, PROTOCOL_J1939 };

/* The profile functions of the kernel32 stand-in beside this library. */
unsigned int GetPrivateProfileString(const char *section, const char *key, const char *defaultVal,
                                     char *outBuffer, int outBufferSize, const char *fileName);
unsigned int GetPrivateProfileInt(const char *section, const char *key, unsigned int defaultVal, const char *fileName);

struct message { struct message *next; int length; unsigned char bytes[]; };

struct ecu
{
    int mid, engineSpeed, vehicleSpeed;
    char make[64], model[64], serial[64], active[512], inactive[512], lamps[64];
};

struct client
{
    int used, disconnected, protocol, passAll, ecuCount;
    unsigned char passMid[256];
    struct message *head, *tail;
    pthread_t broadcaster;
    struct ecu ecus[MAX_ECUS];
};

static struct client clients[MAX_CLIENTS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;

static void vehicle_path(char *path, size_t size)
{
    const char *windir = getenv("windir");
    snprintf(path, size, "%s/vehicle.ini", windir ? windir : ".");
}

static int vehicle_int(const char *section, const char *key)
{
    char path[4096];
    vehicle_path(path, sizeof path);
    return (int)GetPrivateProfileInt(section, key, 0, path);
}

static void vehicle_string(const char *section, const char *key, char *value, int size)
{
    char path[4096];
    vehicle_path(path, sizeof path);
    GetPrivateProfileString(section, key, "", value, size, path);
}

/* Rewrites key=value in section, keeping every other line of the vehicle file. Writers (this
 * driver and the PCL stand-in) take vehicle.ini.lock and replace the file whole, so readers never
 * see half of it. */
static void vehicle_set(const char *section, const char *key, const char *value)
{
    char path[4096], line[4096], current[256] = "", lockPath[4200], newPath[4200];
    vehicle_path(path, sizeof path);
    snprintf(lockPath, sizeof lockPath, "%s.lock", path);
    snprintf(newPath, sizeof newPath, "%s.new", path);
    int lockFile = open(lockPath, O_CREAT | O_RDWR, 0644);
    flock(lockFile, LOCK_EX);
    FILE *in = fopen(path, "r");
    if (!in)
    {
        close(lockFile);
        return;
    }
    char *text = NULL;
    size_t length = 0;
    FILE *out = open_memstream(&text, &length);
    while (fgets(line, sizeof line, in))
    {
        char name[256] = "";
        if (sscanf(line, " [%255[^]]", current) == 1 || sscanf(line, " %255[^= \t]", name) != 1
            || !strchr(line, '=') || strcasecmp(current, section) != 0 || strcasecmp(name, key) != 0)
            fputs(line, out);
        else
            fprintf(out, "%s=%s\n", key, value);
    }
    fclose(in);
    fclose(out);
    if ((out = fopen(newPath, "w")))
    {
        fwrite(text, 1, length, out);
        fclose(out);
        rename(newPath, path);
    }
    free(text);
    close(lockFile);
}

static void load_ecus(struct client *c)
{
    char devices[512], section[64], *item, *save;
    vehicle_string("J1708", "Devices", devices, sizeof devices);
    c->ecuCount = 0;
    for (item = strtok_r(devices, ", ", &save); item && c->ecuCount < MAX_ECUS; item = strtok_r(NULL, ", ", &save))
    {
        struct ecu *e = &c->ecus[c->ecuCount++];
        e->mid = atoi(item);
        snprintf(section, sizeof section, "J1708 %d", e->mid);
        vehicle_string(section, "Make", e->make, sizeof e->make);
        vehicle_string(section, "Model", e->model, sizeof e->model);
        vehicle_string(section, "Serial", e->serial, sizeof e->serial);
        vehicle_string(section, "Active", e->active, sizeof e->active);
        vehicle_string(section, "Inactive", e->inactive, sizeof e->inactive);
        vehicle_string(section, "Lamps", e->lamps, sizeof e->lamps);
        e->engineSpeed = vehicle_int(section, "EngineSpeed");
        e->vehicleSpeed = vehicle_int(section, "VehicleSpeed");
    }
}

static unsigned int now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (unsigned int)(t.tv_sec * 1000 + t.tv_nsec / 1000000);
}

/* Queues a message from mid for the client, if its filters pass it. Called with the lock held. */
static void deliver(struct client *c, int mid, const unsigned char *data, int length)
{
    if (!c->passAll && !c->passMid[mid & 0xFF])
        return;
    struct message *m = malloc(sizeof *m + 5 + length);
    unsigned int stamp = now_ms();
    m->next = NULL;
    m->length = 5 + length;
    m->bytes[0] = stamp >> 24, m->bytes[1] = stamp >> 16, m->bytes[2] = stamp >> 8, m->bytes[3] = stamp;
    m->bytes[4] = (unsigned char)mid;
    memcpy(m->bytes + 5, data, length);
    if (c->tail)
        c->tail->next = m;
    else
        c->head = m;
    c->tail = m;
    pthread_cond_broadcast(&changed);
}

/* Appends the PID 194 entries of a list such as "P110:0:2,S21:3:1": PID or SID byte, status, count. */
static int add_faults(unsigned char *out, int n, const char *list, int inactive)
{
    char copy[512], *item, *save;
    snprintf(copy, sizeof copy, "%s", list);
    for (item = strtok_r(copy, ", ", &save); item && n < 250; item = strtok_r(NULL, ", ", &save))
    {
        int code = 0, fmi = 0, count = 0, sid = (item[0] == 'S' || item[0] == 's');
        if (sscanf(item + 1, "%d:%d:%d", &code, &fmi, &count) < 2)
            continue;
        out[n++] = (unsigned char)(code & 0xFF);
        out[n++] = (unsigned char)(0x80 | (inactive ? 0x40 : 0) | (code < 256 ? 0x20 : 0) | (sid ? 0x10 : 0) | (fmi & 0x0F));
        out[n++] = (unsigned char)count;
    }
    return n;
}

static int lamp_lit(const struct ecu *e, const char *lamp)
{
    char copy[64], *item, *save;
    snprintf(copy, sizeof copy, "%s", e->lamps);
    for (item = strtok_r(copy, ", ", &save); item; item = strtok_r(NULL, ", ", &save))
        if (strcasecmp(item, lamp) == 0)
            return 1;
    return 0;
}

/* The ECU's answer to a request for pid. Called with the lock held. */
static void answer(struct client *c, const struct ecu *e, int pid)
{
    unsigned char d[256];
    int n = 0;
    switch (pid)
    {
    case 243: /* component id: make*model*serial* */
        d[0] = 243, d[2] = (unsigned char)e->mid;
        n = 3 + snprintf((char *)d + 3, sizeof d - 3, "%-5.5s*%s*%s*", e->make, e->model, e->serial);
        d[1] = (unsigned char)(n - 2);
        break;
    case 194:
        d[0] = 194;
        n = add_faults(d, 2, e->active, 0);
        n = add_faults(d, n, e->inactive, 1);
        d[1] = (unsigned char)(n - 2);
        break;
    case 190: /* 0.25 rpm a bit, low byte first */
        d[0] = 190, d[1] = (unsigned char)((e->engineSpeed * 4) & 0xFF), d[2] = (unsigned char)((e->engineSpeed * 4) >> 8);
        n = 3;
        break;
    case 84: /* 0.5 mph a bit */
        d[0] = 84, d[1] = (unsigned char)(e->vehicleSpeed * 2);
        n = 2;
        break;
    case 44: /* two bits a lamp: red stop, amber warning, protect */
        d[0] = 44, d[1] = (unsigned char)(lamp_lit(e, "RSL") | lamp_lit(e, "AWL") << 2 | lamp_lit(e, "PL") << 4);
        n = 2;
        break;
    default:
        return;
    }
    deliver(c, e->mid, d, n);
}

static struct client *find_client(int id)
{
    return (id > 0 && id < MAX_CLIENTS && clients[id].used && !clients[id].disconnected) ? &clients[id] : NULL;
}

static void *broadcast(void *arg)
{
    struct client *c = arg;
    struct timespec wake;
    int tick = 0, i;
    pthread_mutex_lock(&lock);
    while (!c->disconnected)
    {
        for (i = 0; i < c->ecuCount; i++)
        {
            answer(c, &c->ecus[i], 84);
            answer(c, &c->ecus[i], 190);
            if (tick % 10 == 0)
            {
                answer(c, &c->ecus[i], 44);
                answer(c, &c->ecus[i], 194);
            }
        }
        tick++;
        clock_gettime(CLOCK_REALTIME, &wake);
        wake.tv_nsec += 100000000;
        if (wake.tv_nsec >= 1000000000)
            wake.tv_sec++, wake.tv_nsec -= 1000000000;
        while (!c->disconnected && pthread_cond_timedwait(&changed, &lock, &wake) == 0)
            ;
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

short RP1210_ClientConnect(void *hwndClient, short device, const char *protocol, int txBufferSize, int rxBufferSize, short isAppPacketizing)
{
    int id, kind;
    if (device != vehicle_int("Adapter", "DeviceID"))
        return ERR_HARDWARE_NOT_RESPONDING;
    if (strcasecmp(protocol, "J1708") == 0)
        kind = PROTOCOL_J1708;
    else if (strcasecmp(protocol, "J1939") == 0)
        kind = PROTOCOL_J1939;
    else
        return ERR_INVALID_PROTOCOL;
    pthread_mutex_lock(&lock);
    for (id = 1; id < MAX_CLIENTS && clients[id].used; id++)
        ;
    if (id == MAX_CLIENTS)
    {
        pthread_mutex_unlock(&lock);
        return ERR_CLIENT_AREA_FULL;
    }
    struct client *c = &clients[id];
    memset(c, 0, sizeof *c);
    c->used = 1;
    c->protocol = kind;
    if (kind == PROTOCOL_J1708)
    {
        load_ecus(c);
        pthread_create(&c->broadcaster, NULL, broadcast, c);
    }
    pthread_mutex_unlock(&lock);
    return (short)id;
}

short RP1210_ClientDisconnect(short clientId)
{
    pthread_mutex_lock(&lock);
    struct client *c = find_client(clientId);
    if (!c)
    {
        pthread_mutex_unlock(&lock);
        return ERR_INVALID_CLIENT_ID;
    }
    c->disconnected = 1;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    if (c->protocol == PROTOCOL_J1708)
        pthread_join(c->broadcaster, NULL);
    pthread_mutex_lock(&lock);
    while (c->head)
    {
        struct message *m = c->head;
        c->head = m->next;
        free(m);
    }
    c->tail = NULL;
    c->used = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

void RP1210_ReadVersion(char *dllMajor, char *dllMinor, char *apiMajor, char *apiMinor)
{
    *dllMajor = '2', *dllMinor = '1', *apiMajor = '1', *apiMinor = '0';
}

short RP1210_SendCommand(short command, short clientId, const unsigned char *args, short argSize)
{
    pthread_mutex_lock(&lock);
    struct client *c = find_client(clientId);
    short result = 0;
    if (!c)
        result = ERR_INVALID_CLIENT_ID;
    else if (command == 3 || command == 17) /* all filters to pass, to discard */
    {
        c->passAll = command == 3;
        memset(c->passMid, 0, sizeof c->passMid);
    }
    else if (command == 7 && argSize > 0) /* J1708 filter on a MID */
        c->passMid[args[0]] = 1;
    else if (command != 0 && command != 4 && command != 5 && command != 14 && command != 15 && command != 16
             && command != 18 && command != 19)
        result = ERR_INVALID_COMMAND;
    pthread_mutex_unlock(&lock);
    return result;
}

short RP1210_ReadMessage(short clientId, unsigned char *buffer, short bufferSize, short blockOnRead)
{
    pthread_mutex_lock(&lock);
    struct client *c = find_client(clientId);
    while (c && !c->head && blockOnRead)
    {
        pthread_cond_wait(&changed, &lock);
        c = find_client(clientId);
    }
    if (!c)
    {
        pthread_mutex_unlock(&lock);
        return -ERR_CLIENT_DISCONNECTED;
    }
    struct message *m = c->head;
    short length = 0;
    if (m)
    {
        c->head = m->next;
        if (!c->head)
            c->tail = NULL;
        length = (short)(m->length < bufferSize ? m->length : bufferSize);
        memcpy(buffer, m->bytes, length);
        free(m);
    }
    pthread_mutex_unlock(&lock);
    return length;
}

/* A J1708 message from the tool: priority, its MID, then the data. */
short RP1210_SendMessage(short clientId, const unsigned char *message, short size, short notifyStatusOnTx, short blockOnSend)
{
    int i;
    pthread_mutex_lock(&lock);
    struct client *c = find_client(clientId);
    if (!c)
    {
        pthread_mutex_unlock(&lock);
        return ERR_INVALID_CLIENT_ID;
    }
    const unsigned char *data = message + 2;
    int length = size - 2;
    for (i = 0; c->protocol == PROTOCOL_J1708 && length >= 2 && i < c->ecuCount; i++)
    {
        struct ecu *e = &c->ecus[i];
        if (data[0] == 0) /* request for a PID */
            answer(c, e, data[1]);
        else if (data[0] == 195 && length >= 3 && data[2] == e->mid) /* clear the inactive faults */
        {
            char section[64];
            unsigned char ack[] = { 196, 2, message[1], 0x80 };
            snprintf(section, sizeof section, "J1708 %d", e->mid);
            vehicle_set(section, "Inactive", "");
            e->inactive[0] = 0;
            deliver(c, e->mid, ack, sizeof ack);
        }
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Device located (USB), the client counts a protocol, then the adapter's id 10, 200 and its
 * firmware (3.2) and hardware (1.0) versions. */
short RP1210_GetHardwareStatus(short clientId, unsigned char *buffer, short bufferSize, short blockOnRequest)
{
    unsigned char status[16] = { 0x05, 0, 0, 0, 0, 0, 0, 0, 0, 0, 10, 200, 3, 2, 1, 0 };
    int id;
    pthread_mutex_lock(&lock);
    if (!find_client(clientId))
    {
        pthread_mutex_unlock(&lock);
        return ERR_INVALID_CLIENT_ID;
    }
    for (id = 1; id < MAX_CLIENTS; id++)
        if (find_client(id))
        {
            int offset = clients[id].protocol == PROTOCOL_J1939 ? 2 : 4;
            status[1]++;
            status[offset] = 0x03;
            status[offset + 1]++;
        }
    pthread_mutex_unlock(&lock);
    memcpy(buffer, status, bufferSize < 16 ? bufferSize : 16);
    return 0;
}

short RP1210_GetErrorMsg(short errorCode, char *description)
{
    const char *text;
    switch (errorCode)
    {
    case ERR_INVALID_CLIENT_ID: text = "Invalid client id"; break;
    case ERR_CLIENT_AREA_FULL: text = "No more clients can connect"; break;
    case ERR_INVALID_PROTOCOL: text = "Protocol not supported"; break;
    case ERR_HARDWARE_NOT_RESPONDING: text = "The adapter is not responding"; break;
    case ERR_INVALID_COMMAND: text = "Command not supported"; break;
    case ERR_CLIENT_DISCONNECTED: text = "The client is disconnected"; break;
    default: text = "Unknown error"; break;
    }
    strcpy(description, text);
    return 0;
}
